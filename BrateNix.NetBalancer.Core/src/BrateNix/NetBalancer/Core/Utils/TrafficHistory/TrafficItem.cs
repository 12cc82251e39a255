/*
 * Pairs an identifier of any type with In and Out traffic totals for XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace BrateNix.NetBalancer.Core.Utils.TrafficHistory
{
    [Serializable]
    public class TrafficItem<T>
    { 
        [XmlElement("ID")]
        public T ID { get; set; }

        [XmlElement("In")]
        public UInt64 In { get; set; }

        [XmlElement("Out")]
        public UInt64 Out { get; set; }
    }
}
