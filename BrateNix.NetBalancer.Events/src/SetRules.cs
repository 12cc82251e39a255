/*
 * Command subtype carrying an array of RuleInfo entries, null until RuleData is assigned.
 */
namespace Events
{
	public class SetRules : Command
	{
        public RuleInfo[] RuleData { get; set; } 
    }
}
