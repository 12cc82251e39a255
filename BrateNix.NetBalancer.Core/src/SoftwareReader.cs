/*
 * Gathers operating system, processor, memory and computer system details from WMI in root\cimv2
 * into one SoftwareInfo. Five queries run in turn against one scope: for the operating system,
 * processor and computer system only the first returned object is read, while memory array and
 * module capacities are summed over all results. Most values go through Convert.ToString, so a
 * null property becomes an empty string, and fields whose query returns nothing keep their
 * defaults.
 */
using Events;
using System;
using System.Management;

/// <summary>
/// Software information.
/// </summary>
public static class SoftwareReader
{
  /// <summary>
  /// Get system information.
  /// </summary>
  /// <returns>Software Information structure.</returns>
  public static SoftwareInfo ReadSoftwareInfo()
  {
    SoftwareInfo MyInfo = new SoftwareInfo();
    string strDate;
    // A single scope is shared by all five searchers below.
    ManagementScope objScope = new ManagementScope(@"\root\cimv2");
    ObjectQuery objQuery = new ObjectQuery("select * from Win32_OperatingSystem");
    ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(objScope, objQuery);
    foreach (ManagementObject MgmtObj in objSearcher.Get())
    {
      MyInfo.OsName = Convert.ToString(MgmtObj["Caption"]);
      MyInfo.OsVersion = Convert.ToString(MgmtObj["Version"]);
      MyInfo.OsBuildNumber = Convert.ToString(MgmtObj["BuildNumber"]);
      MyInfo.OsSuiteMask = Convert.ToString(MgmtObj["SuiteMask"]);
      MyInfo.OsSystemDirectory = Convert.ToString(MgmtObj["SystemDirectory"]);
      MyInfo.OsCodeSet = Convert.ToString(MgmtObj["CodeSet"]);
      MyInfo.OsDirectory = Convert.ToString(MgmtObj["WindowsDirectory"]);
      // InstallDate is a CIM datetime string: the first eight characters give year, month and day,
      // and the time and offset that follow are dropped.
      strDate = (string)MgmtObj["InstallDate"];
      DateTime dt = new DateTime(int.Parse(strDate.Substring(0, 4)), int.Parse(strDate.Substring(4, 2)),
                       int.Parse(strDate.Substring(6, 2)));
      MyInfo.OsInstallDate = dt;
      MyInfo.OsRegisteredUser = Convert.ToString(MgmtObj["RegisteredUser"]);
      MyInfo.OsCsdNumber = Convert.ToString(MgmtObj["CSDVersion"]);
      MyInfo.OsSerialNumber = Convert.ToString(MgmtObj["SerialNumber"]);
      MyInfo.OsOrganization = Convert.ToString(MgmtObj["Organization"]);
      // Leaving the loop here keeps only the first operating system object.
      break;
    }

    objQuery = new ObjectQuery("select * from Win32_Processor");
    ManagementObjectSearcher objSearcherCPUInfo = new ManagementObjectSearcher(objScope, objQuery);

    // Assume only 1 processor
    foreach (ManagementObject MgmtObj in objSearcherCPUInfo.Get())
    {
      MyInfo.ProcName = Convert.ToString(MgmtObj["Name"]);
      MyInfo.ProcCurrentClockSpeed = Convert.ToString(MgmtObj["CurrentClockSpeed"]);
      MyInfo.ProcExtClock = Convert.ToString(MgmtObj["ExtClock"]);
      MyInfo.ProcStatus = Convert.ToString(MgmtObj["Status"]);
      MyInfo.ProcDesciption = Convert.ToString(MgmtObj["Description"]);
      MyInfo.ProcType = Convert.ToString(MgmtObj["ProcessorType"]);
      MyInfo.ProcId = Convert.ToString(MgmtObj["ProcessorID"]);
      MyInfo.ProcManufacturer = Convert.ToString(MgmtObj["Manufacturer"]);
      MyInfo.ProcVersion = Convert.ToString(MgmtObj["Version"]);
      break;
    }

    objQuery = new ObjectQuery("select * from Win32_PhysicalMemoryArray");
    ManagementObjectSearcher objSearcherPPh = new ManagementObjectSearcher(objScope, objQuery);
    ManagementObjectCollection moc = objSearcherPPh.Get();
    ulong MemoryCapacity = 0;
    // MaxCapacity of every memory array is added up; a value that fails conversion is written to
    // the console and skipped, and the sum continues.
    foreach (ManagementObject mo in moc)
    {
      try
      {
        MemoryCapacity += System.Convert.ToUInt64(mo["MaxCapacity"]);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error in SoftwareReader.MemoryCapacity: " + ex);
      }
    }

    MyInfo.MemoryCapacity = MemoryCapacity;

    objQuery = new ObjectQuery("select Capacity from Win32_PhysicalMemory");
    ManagementObjectSearcher objSearcherHMC = new ManagementObjectSearcher(objScope, objQuery);
    moc = objSearcherHMC.Get();
    ulong MemoryInstalled = 0;
    // Each installed module's Capacity is summed the same way, so MemoryInstalled totals every
    // module whose value converts.
    foreach (ManagementObject mo in moc)
    {
      try
      {
        ulong capacity = Convert.ToUInt64(mo["Capacity"]);
        MemoryInstalled = MemoryInstalled + capacity;
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error in SoftwareReader.MemoryCapacity." + ex);
      }
    }
    MyInfo.MemoryInstalled = MemoryInstalled;

    objQuery = new ObjectQuery("select * from Win32_ComputerSystem");
    ManagementObjectSearcher objSearcherMCS = new ManagementObjectSearcher(objScope, objQuery);

    foreach (ManagementObject mo in objSearcherMCS.Get())
    {
      // Only the first computer system object is read; if a property read throws, the error is
      // written to the console and the loop ends, keeping the fields already set.
      try
      {
        MyInfo.SystemType = Convert.ToString(mo["SystemType"]);
        MyInfo.SystemDescription = Convert.ToString(mo["Description"]);
        MyInfo.SystemOwner = Convert.ToString(mo["PrimaryOwnerName"]);
        MyInfo.SystemIsDomain = Convert.ToString(mo["PartOfDomain"]);
        MyInfo.SystemDomain = Convert.ToString(mo["Domain"]);
        MyInfo.SystemProcessorsCount = Convert.ToString(mo["NumberOfProcessors"]);
        MyInfo.SystemInfraredSupported = Convert.ToString(mo["InfraredSupported"]);
        MyInfo.SystemVendor = Convert.ToString(mo["Manufacturer"]);
        MyInfo.SystemDaylightInEffect = Convert.ToString(mo["DaylightInEffect"]);
        MyInfo.SystemBootupState = Convert.ToString(mo["BootupState"]);
        break;
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error in SoftwareReader.MemoryCapacity." + ex);
        break;
      }
    }

    return MyInfo;
  }
}
