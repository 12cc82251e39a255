/*
 * Static facade that forwards every call unchanged to MachineInfoCollector, adding no caching,
 * validation or state of its own, so all behaviour lives in the collector.
 */
namespace BrateNix.Ellipter
{
	public static class MachineInfoReader
	{
		/// <summary>
		/// The params array lets callers pass any number of MachineInfo values, or none at all; the
		/// array goes straight to ComputeMachineId, which decides how they form the id.
		/// </summary>
		public static long ReadMachineID(params MachineInfo[] infoToUse)
		{
			return MachineInfoCollector.ComputeMachineId(infoToUse);
		}

		/// <summary>
		/// Takes the same arguments as ReadMachineID but delegates to ComputeMachineId16 and
		/// returns an int instead of a long.
		/// </summary>
		public static int ReadMachineID16(params MachineInfo[] infoToUse)
		{
			return MachineInfoCollector.ComputeMachineId16(infoToUse);
		}

		public static string GetMainboardSerialNumber()
		{
			return MachineInfoCollector.QueryMainboardSerialNumber();
		}

		public static string GetMachineName()
		{
			return MachineInfoCollector.QueryMachineName();
		}

		public static string GetDomainName()
		{
			return MachineInfoCollector.QueryDomainName();
		}

		public static string GetUserName()
		{
			return MachineInfoCollector.QueryUserName();
		}

		public static string GetUserSid()
		{
			return MachineInfoCollector.QueryUserSid();
		}

		public static string GetMachineSid()
		{
			return MachineInfoCollector.QueryMachineSid();
		}

		public static string GetBiosVersion()
		{
			return MachineInfoCollector.QueryBiosVersion();
		}

		public static string GetProcessorID()
		{
			return MachineInfoCollector.QueryProcessorId();
		}

		public static long GetMemoryAmount()
		{
			return MachineInfoCollector.QueryMemoryAmount();
		}

		public static long[] GetHddCapacities()
		{
			return MachineInfoCollector.QueryHddCapacities();
		}

		public static string[] GetHddSerialNumbers()
		{
			return MachineInfoCollector.QueryHddSerialNumbers();
		}

		public static string[] GetNetworkCardMac()
		{
			return MachineInfoCollector.QueryNetworkCardMacs();
		}
	}
}
