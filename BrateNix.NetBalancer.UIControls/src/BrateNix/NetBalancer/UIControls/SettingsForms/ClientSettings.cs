/*
 * Holds the client's saved settings as two plain serializable classes: a holder pairs the service
 * settings with the display preferences so that both can be written to and read from XML together.
 */
using Events;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Utils;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace BrateNix.NetBalancer.UIControls.SettingsForms
{
    [Serializable]
    public class ClientSettingsHolder
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the holder when it
        /// reads XML back.
        /// </summary>
        public ClientSettingsHolder() { }

        public SettingsInfo ServiceSettings { get; set; }

        public GuiSettings GuiSettings { get; set; }
    }

    [Serializable]
    public class GuiSettings
    {
        public bool Autorun { get; set; }
        public TrafficUnit TrafficUnit { get; set; }
        public bool ShowTrafficDecimals { get; set; }
        public bool ShowOnlineOnlyProcesses { get; set; }
        public bool ShowDefaultPriorityBlank { get; set; }
        public bool ShowPriorityImages { get; set; }
        public bool CheckNews { get; set; }
        public bool ShowGraphBars { get; set; }
        public bool FillTrafficCurves { get; set; }
        /// <summary>
        /// The XmlElement Type tells the serializer to write this Color as an XmlColor element; the
        /// other three colour properties below use the same mapping.
        /// </summary>
        [XmlElement(Type = typeof(XmlColor))]
        public Color UpColor { get; set; }
        [XmlElement(Type = typeof(XmlColor))]
        public Color DownColor { get; set; }

        [XmlElement(Type = typeof(XmlColor))]
        public Color TrayUpColor { get; set; }
        [XmlElement(Type = typeof(XmlColor))]
        public Color TrayDownColor { get; set; }
        public bool ShowPing { get; set; }
        public string PingServer { get; set; }
        public bool ShowLegacyPanel { get; set; }
    }
}
