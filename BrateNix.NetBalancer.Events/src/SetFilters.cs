/*
 * Command subtype carrying an array of FilterInfo entries, null until FilterData is assigned.
 */
namespace Events
{
	public class SetFilters : Command
	{
        public FilterInfo[] FilterData { get; set; }
    }
}
