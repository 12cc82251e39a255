/*
 * Holds mainboard, chipset, southbridge and BIOS descriptions as strings, plus a graphics link
 * width as an integer. BiosDate is a string rather than a DateTime, so it keeps whatever text it
 * was given.
 */
namespace Events.Hardware
{
    public class MainboardInfo
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string ModelRev { get; set; }
        public string SerialNumber { get; set; }
        public string ChipsetManufacturer { get; set; }
        public string Chipset { get; set; }
        public string ChipsetRev { get; set; }
        public string SouthbridgeManufacturer { get; set; }
        public string Southbridge { get; set; }
        public string Bios { get; set; }
        public string BiosVersion { get; set; }
        public string BiosDate { get; set; }
        public string GraphicVersion { get; set; }
        public int GraphicLinkWidth { get; set; }
    }
}
