/*
 * Decides whether a traffic rule may apply from per-rule verdicts: the first entry whose RuleId
 * matches decides when Cond has a value, and otherwise the rule is allowed.
 */
using System;
using System.Linq;

namespace BrateNix.NetBalancer.Core.Rules
{
    [Serializable]
    public class Condition
    {
        public Guid RuleId { get; set; }

        public bool? Cond { get; set; }

        public static bool IsRuleAllowed(TrafficRule rule, Condition[] conditions)
        {
            var condition = conditions.FirstOrDefault(c => c.RuleId == rule.Id);
            if (condition != null)
            {
                if (condition.Cond.HasValue)
                    return condition.Cond.Value;
            }

            return true;
        }
    }
}
