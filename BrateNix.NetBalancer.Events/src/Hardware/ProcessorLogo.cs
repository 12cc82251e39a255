using System.Globalization;

namespace Events.Hardware
{
    /// <summary>
    /// Names the logo image of a processor by the ID the hardware reader gives it
    /// </summary>
    public static class ProcessorLogo
    {
        public static string GetLogoName(uint id)
        {
            return "CPU" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
