/*
 * Holds the settings of a traffic-volume condition on a rule, serialized to XML under the element
 * names on each field. RuleEngine compares traffic summed over time and timeUnit against quantity.
 * It matches above quantity when moreThan is set and below it otherwise, and it checks the
 * condition only when enabled is set.
 */
using BrateNix.NetBalancer.Core.Utils;
using BrateNix.NetBalancer.Core.Utils.TrafficHistory;
using System;
using System.Xml.Serialization;

namespace BrateNix.NetBalancer.Core.Rules
{
    [Serializable]
    public class TrafficRuleCondition
    {
        [XmlElement("Enabled")]
        public bool enabled;

        [XmlElement("MoreThan")]
        public bool moreThan;

        [XmlElement("Quantity")]
        public ulong quantity;

        [XmlElement("Unit")]
        public TrafficUnit unit;

        /// <summary>
        /// A null value takes both direction branches when RuleEngine.CheckCondition adds live
        /// per-second counts.
        /// </summary>
        [XmlElement("Sent")]
        public bool? sent;

        [XmlElement("Time")]
        public int time;

        [XmlElement("TimeUnit")]
        public TimeUnit timeUnit;

        /// <summary>
        /// Compares every setting field by field, so two separate instances with the same settings
        /// are equivalent; null never is.
        /// </summary>
        public bool IsEquivalentTo(TrafficRuleCondition other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (enabled != other.enabled)
                return false;

            if (moreThan != other.moreThan)
                return false;

            if (quantity != other.quantity)
                return false;

            if (unit != other.unit)
                return false;

            if (sent != other.sent)
                return false;

            if (time != other.time)
                return false;

            if (timeUnit != other.timeUnit)
                return false;

            return true;
        }
    }
}
