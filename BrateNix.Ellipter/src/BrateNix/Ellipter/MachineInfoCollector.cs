using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Principal;

namespace BrateNix.Ellipter
{
	/// <summary>
	/// Reads the machine identifiers: from WMI on Windows, from /proc and /sys under Mono. A fact
	/// that can't be read comes back empty.
	/// </summary>
	internal static class MachineInfoCollector
	{
		internal static bool IsMono
		{
			get { return Type.GetType("Mono.Runtime") != null; }
		}

		internal static long ComputeMachineId(MachineInfo[] infoToUse)
		{
			return Crc32Calculator.ComputeCrc32(Describe(infoToUse));
		}

		internal static int ComputeMachineId16(MachineInfo[] infoToUse)
		{
			return Crc16Calculator.ComputeChecksum16(Describe(infoToUse));
		}

		private static string Describe(IEnumerable<MachineInfo> infoToUse)
		{
			return string.Join("|", infoToUse.Distinct().OrderBy(i => i).Select(Read).ToArray());
		}

		private static string Read(MachineInfo info)
		{
			switch (info)
			{
				case MachineInfo.ProcessorId: return QueryProcessorId();
				case MachineInfo.Memory: return QueryMemoryAmount().ToString();
				case MachineInfo.HddSerial: return string.Join(",", QueryHddSerialNumbers());
				case MachineInfo.HddCapacity: return string.Join(",", QueryHddCapacities().Select(c => c.ToString()).ToArray());
				case MachineInfo.NetworkMac: return string.Join(",", QueryNetworkCardMacs());
				case MachineInfo.Billing: return QueryMainboardSerialNumber();
				case MachineInfo.BiosVersion: return QueryBiosVersion();
				case MachineInfo.MachineName: return QueryMachineName();
				case MachineInfo.DomainName: return QueryDomainName();
				case MachineInfo.UserName: return QueryUserName();
				case MachineInfo.UserSid: return QueryUserSid();
				default: return QueryMachineSid();
			}
		}

		internal static string QueryProcessorId()
		{
			if (!IsMono)
				return Wmi("Win32_Processor", "ProcessorId").FirstOrDefault() ?? string.Empty;
			// The CPUID signature as /proc/cpuinfo gives it: vendor, family, model, stepping.
			string[] keys = { "vendor_id", "cpu family", "model", "stepping" };
			string[] values = keys.Select(k => CpuInfo(k)).ToArray();
			return values.Any(v => v.Length == 0) ? string.Empty : string.Join("-", values);
		}

		internal static long QueryMemoryAmount()
		{
			if (!IsMono)
				return ToLong(Wmi("Win32_ComputerSystem", "TotalPhysicalMemory").FirstOrDefault());
			string line = ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:"));
			return line == null ? 0 : ToLong(line.Split(' ').Where(p => p.Length > 0).ElementAt(1)) * 1024;
		}

		internal static string[] QueryHddSerialNumbers()
		{
			if (!IsMono)
				return Wmi("Win32_PhysicalMedia", "SerialNumber").Select(s => s.Trim()).ToArray();
			return Disks().Select(d => ReadText(Path.Combine(d, "device/serial"))).Where(s => s.Length > 0).ToArray();
		}

		internal static long[] QueryHddCapacities()
		{
			if (!IsMono)
				return Wmi("Win32_DiskDrive", "Size").Select(ToLong).ToArray();
			// /sys counts 512-byte sectors
			return Disks().Select(d => ToLong(ReadText(Path.Combine(d, "size"))) * 512).ToArray();
		}

		internal static string[] QueryNetworkCardMacs()
		{
			try
			{
				return NetworkInterface.GetAllNetworkInterfaces()
					.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
					.Select(n => n.GetPhysicalAddress().ToString())
					.Where(m => m.Length > 0 && m.Trim('0').Length > 0)
					.ToArray();
			}
			catch (NetworkInformationException)
			{
				return new string[0];
			}
		}

		internal static string QueryMainboardSerialNumber()
		{
			return IsMono ? ReadText("/sys/class/dmi/id/board_serial") : Wmi("Win32_BaseBoard", "SerialNumber").FirstOrDefault() ?? string.Empty;
		}

		internal static string QueryBiosVersion()
		{
			return IsMono ? ReadText("/sys/class/dmi/id/bios_version") : Wmi("Win32_BIOS", "Version").FirstOrDefault() ?? string.Empty;
		}

		internal static string QueryMachineName()
		{
			return Environment.MachineName;
		}

		internal static string QueryDomainName()
		{
			return Environment.UserDomainName;
		}

		internal static string QueryUserName()
		{
			return Environment.UserName;
		}

		internal static string QueryUserSid()
		{
			return IsMono ? string.Empty : WindowsIdentity.GetCurrent().User.Value;
		}

		internal static string QueryMachineSid()
		{
			if (IsMono)
				return string.Empty;
			SecurityIdentifier domain = WindowsIdentity.GetCurrent().User.AccountDomainSid;
			return domain == null ? string.Empty : domain.Value;
		}

		private static IEnumerable<string> Wmi(string className, string property)
		{
			var values = new List<string>();
			try
			{
				using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + className))
					foreach (ManagementBaseObject item in searcher.Get())
						if (item[property] != null)
							values.Add(item[property].ToString());
			}
			catch (ManagementException)
			{
			}
			return values;
		}

		private static string CpuInfo(string key)
		{
			string line = ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.Split(':')[0].Trim() == key);
			return line == null ? string.Empty : line.Substring(line.IndexOf(':') + 1).Trim();
		}

		private static IEnumerable<string> Disks()
		{
			// Whole disks only: partitions, loop and ram devices are left out
			return Directory.Exists("/sys/block")
				? Directory.GetDirectories("/sys/block").Where(d => Directory.Exists(Path.Combine(d, "device")))
				: Enumerable.Empty<string>();
		}

		private static string[] ReadLines(string path)
		{
			return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
		}

		private static string ReadText(string path)
		{
			try
			{
				return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
			}
			catch (UnauthorizedAccessException)
			{
				return string.Empty;
			}
			catch (IOException)
			{
				return string.Empty;
			}
		}

		private static long ToLong(string text)
		{
			long value;
			return long.TryParse(text, out value) ? value : 0;
		}
	}
}
