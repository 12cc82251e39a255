/*
 * Load event types: one carries a single load value, another an array of load entries paired with
 * process ids; disk and memory variants add no fields.
 */
namespace Events.Other
{
	public abstract class LoadEvent: Event
	{
	}

	public class CpuLoadEvent: LoadEvent
	{
		public double Load { get; set; }
	}

	public class ProcessCpuLoadEvent: LoadEvent
	{
		public LoadData[] Loads { get; set; }
	}

	public class DiskLoadEvent: LoadEvent
	{
	}

	public class MemoryLoadEvent: LoadEvent
	{
	}

	public class LoadData
	{
		public double Load { get; set; }
		public long ProcessId { get; set; }
	}
}
