/*
 * Builds snapshots of Windows processes from WMI Win32_Process records. A static cache keyed by
 * process id is filled from a full enumeration on the first Get, and misses are then topped up by
 * single-id queries. FromManagementObject reads each WMI property in its own try block, so one
 * failed property does not lose the others. For rundll32 command lines, the executable path is
 * replaced with the DLL named in the arguments, and that name is looked up on PATH when it is not
 * a full path. The SHGetFileInfo interop types at the end are declared for shell32 calls.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using BrateNix.NetBalancer.Core.Connections;

namespace BrateNix.NetBalancer.Core.Processes
{
        [Serializable()]
        public partial class ProcessInfo
        {
			/// <summary>
			/// Shared by all callers and null until the first Get. Entries are removed only through
			/// RemoveFromCache, so a reused id keeps returning the old entry until it is removed.
			/// </summary>
			private static Dictionary<uint, ProcessInfo>cache=null;
			public NetworkConnection[]Connections {get;set;}
			public string commandLine;
			private string executablePath;
			private string executablePathLower;
			public string Description {get; private set;}
            public DateTime creationDate;
            public long pid;
            public string name;
            private uint priority;
			public uint parrentId;
			public bool hasParent=true;
			public bool IsPathUnknown {get;private set;}
			/// <summary>
			/// The setter keeps the lowercase copy in step with the path; a null or empty path is
			/// stored unchanged in both fields.
			/// </summary>
			public string ExecutablePath {get{return executablePath;}set{ executablePath=value; executablePathLower=String.IsNullOrEmpty(executablePath)?executablePath:executablePath.ToLower();}}
			public string ExecutablePathLower{get{return executablePathLower;}}
			/// <summary>
			/// Re-queries WMI for this pid. It returns the new record only when the id is still
			/// live and its path differs from this instance's path (compared case-sensitively). It
			/// returns null both when the process is gone and when the path is the same.
			/// </summary>
			public ProcessInfo GetProcessReusingId()
			{
				var current=Query((uint)pid);
				if(current==null)
					return null;
				if(current.ExecutablePath!=this.ExecutablePath)
					return current;
				return null;
			}
			public static ProcessInfo Get(uint processId)
			{
				ProcessInfo info;
				List<ProcessInfo>all;
				try
				{
					// The first call pays for enumerating every process; later calls only look up
					// the dictionary.
					if(cache==null)
					{
						cache=new Dictionary<uint, ProcessInfo>();
						all=GetAll();
						foreach(var process in all)
							cache[(uint)process.pid]=process;
					}
					// On a miss it falls back to a single-id WMI query and caches the result only
					// if one is found, so a lookup for a dead id queries WMI every time.
					cache.TryGetValue(processId, out info);
					if(info==null)
					{
						info=Query(processId);
						if(info!=null)
							cache[(uint)info.pid]=info;
					}
					return info;
				}
				catch(Exception e)
				{
					Debug.LogException(e);
					return null;
				}
			}
            /// <summary>
            /// Each WMI instance is converted through FromManagementObject; if enumeration throws,
            /// the processes collected so far are still returned.
            /// </summary>
            public static List<ProcessInfo> GetAll()
            {
                var result = new List<ProcessInfo>();
				try
				{
					ManagementClass processClass = new ManagementClass("Win32_Process");
					foreach (ManagementObject process in processClass.GetInstances())
						result.Add(FromManagementObject(process));
				}
				catch(Exception e){Debug.LogException(e);}
                return result;
            }
			/// <summary>
			/// The id is truncated to uint to match the cache keys.
			/// </summary>
			public static void RemoveFromCache(long processId)
			{
				if(cache!=null && cache.ContainsKey((uint)processId))
					cache.Remove((uint)processId);
			}
			/// <summary>
			/// Returns the first matching instance, or null when WMI finds no process with this id.
			/// </summary>
			private static ProcessInfo Query(uint processId)
			{
				var scope = new ManagementScope("\\root\\cimv2");
                var query = new SelectQuery("Win32_Process", "ProcessId = " + processId);
                var searcher = new ManagementObjectSearcher(scope, query);
                var processes = searcher.Get();
                ProcessInfo p = null;
                foreach (ManagementObject process in processes) 
                {
					p=FromManagementObject(process); 
					break;
				}
				return p;
			}
			/// <summary>
			/// Maps a WMI base priority number onto a name band, for example 8 gives "Normal" and
			/// 12 gives "High".
			/// </summary>
			private static string GetPriorityName(uint value)
			{
				if(value<=4)
                	return "Idle";
				else if(value>=5 & value<=6)
	                return "Below Normal";
				else if(value>=7 & value<=8)
    	            return "Normal";
				else if(value>=9 & value<=10)
        	        return "Above Normal";
				else if(value>=11 & value<=13)
            	    return "High";
				else if(value>=14)
                	return "Real Time";
				else
                	return "Unknown";
			}
            /// <summary>
            /// Lowercases the command line and strips one of several rundll32 prefixes: bare, with
            /// .exe, quoted, under the system directory, or under the system directory without its
            /// drive letter. It then keeps the text before the first comma as the DLL. For example,
            /// "rundll32.exe shell32.dll,Control_RunDLL" gives "shell32.dll". It returns "" when no
            /// prefix matches or when an error occurs.
            /// </summary>
            private static string GetRundllTarget(string commandLine)
            {
                try
                {
                    if (commandLine != "")
                    {
                        commandLine = commandLine.ToLower();
                        // InStr is 1-based and returns 0 when the text is absent, so this branch
                        // takes "rundll32 x" forms that have no ".exe".
                        if (Strings.InStr(commandLine, "rundll32.exe", CompareMethod.Binary) == 0 && commandLine.StartsWith("rundll32") && commandLine != "rundll32")
                            commandLine = Strings.Trim(Regex.Split(commandLine, "rundll32")[1]);
                        else if (commandLine.StartsWith("rundll32.exe") && commandLine != "rundll32.exe")
                            commandLine = Strings.Trim(Regex.Split(commandLine, "rundll32.exe")[1]);
                        else if (commandLine.StartsWith("\"rundll32.exe\"") && commandLine != "\"rundll32.exe\"")
                        {
                            commandLine = commandLine.Replace("\"", "");
                            commandLine = Strings.Trim(Regex.Split(commandLine, "rundll32.exe")[1]);
                        }
                        else if (commandLine.StartsWith(Environment.SystemDirectory.ToLower() + "\\rundll32.exe") && commandLine != Environment.SystemDirectory.ToLower() + "\\rundll32.exe")
                            commandLine = Strings.Trim(Regex.Split(commandLine, "rundll32.exe")[1]);
                        else if (commandLine.StartsWith(Environment.SystemDirectory.Remove(0, 1).ToLower() + "\\rundll32.exe") && commandLine != 
                        Environment.SystemDirectory.Remove(0, 1).ToLower() + "\\rundll32.exe")
                            commandLine = Strings.Trim(Regex.Split(commandLine, "rundll32.exe")[1]);
                        else if (commandLine.StartsWith("\"" + Environment.SystemDirectory.ToLower() + "\\rundll32.exe\"") && commandLine != "\"" + Environment.SystemDirectory.ToLower()
                                    + "\\rundll32.exe\"")
                        {
                            commandLine = commandLine.Replace("\"", "");
                            commandLine = Strings.Trim(Regex.Split(commandLine, "rundll32.exe")[1]);
                        }
                        else if (commandLine.StartsWith("\"" + Environment.SystemDirectory.Remove(0, 1).ToLower() + "\\rundll32.exe\"") && commandLine != "\"" +
                                    Environment.SystemDirectory.Remove(0, 1).ToLower() + "\\rundll32.exe\"")
                        {
                            commandLine = commandLine.Replace("\"", "");
                            commandLine = Strings.Trim(Regex.Split(commandLine, "rundll32.exe")[1]);
                        }
                        else
                            return "";
                        // Anything after the first comma names the entry point and is discarded.
                        string target = Strings.Trim(commandLine.Split(',')[0]);
                        if (target.StartsWith("\"") && target.EndsWith("\""))
                            target = target.Split('\"')[1];
                        if (target.StartsWith(":\\"))
                            target = Convert.ToString(GetSystemRoot()[0]) + target;
                        // A target without any dot gets ".dll" appended, so "shell32" becomes
                        // "shell32.dll".
                        if (Strings.InStr(target, ".", CompareMethod.Binary) == 0)
                            target = target + ".dll";
                        return target;
                    }
                    else
                        return "";
                }
                catch (Exception e) { Debug.LogException(e); }
                return "";
            }
            /// <summary>
            /// Takes the parent of the parent of the system directory, for example
            /// C:\Windows\System32 gives "C:\"; callers use only its first character.
            /// </summary>
            private static string GetSystemRoot()
            {
                return Directory.GetParent(Directory.GetParent(Environment.SystemDirectory).ToString()) + "";
            }
            /// <summary>
            /// Reads PATH by a case-insensitive name match, where the last match wins. It joins
            /// each entry with fileName, adding a backslash when the entry lacks one, and returns
            /// the first candidate that exists, or "" if none does.
            /// </summary>
            private static string FindInPath(string fileName)
            {
                string pathVariable = "";
                foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
                {
                    if (variable.Key.ToString().ToLower() == "path")
                        pathVariable = Convert.ToString(variable.Value);
                }
                string[] directories = pathVariable.Split(';');
                foreach (string directory in directories)
                {
                    string candidate;
                    if (directory.EndsWith("\\"))
                        candidate = directory + fileName;
                    else
                        candidate = directory + "\\" + fileName;
                    if (PathExists(candidate))
                        return candidate;
                }
                return "";
            }
            /// <summary>
            /// Accepts either a file or a directory; an exception is logged and treated as not
            /// existing.
            /// </summary>
            private static bool PathExists(string path)
            {
                try
                {
                    if (File.Exists(path) || System.IO.Directory.Exists(path))
                        return true;
                }
                catch (Exception e) { Debug.LogException(e); }
                return false;
            }
			/// <summary>
			/// Every field is read independently, so a record may be partly filled. If
			/// ParentProcessId cannot be read, hasParent is cleared.
			/// </summary>
			private static ProcessInfo FromManagementObject(ManagementBaseObject process)
			{
                    ProcessInfo p = new ProcessInfo();
					try
					{
                    	p.name = (string)process["Name"];
					}catch(Exception e){Debug.LogException(e);}
					try
					{
                    	p.pid = (uint)process["ProcessId"];
					}catch(Exception e){Debug.LogException(e);}
					try
					{
                    	p.parrentId = (uint)process["ParentProcessId"];
					}
					catch(Exception e)
					{
						p.hasParent=false;
						Debug.LogException(e);
					}
					try
					{
                    	p.priority = (uint)process["Priority"];
					}catch(Exception e){Debug.LogException(e);}
					try
					{
						p.ExecutablePath=(string)process["ExecutablePath"];
					}catch(Exception e){Debug.LogException(e);}
					try
					{
                    	p.commandLine = (string)process["CommandLine"];
					}catch(Exception e){Debug.LogException(e);}
					try
					{
						p.Description=(string)process["Description"];
					}catch(Exception e){Debug.LogException(e);}
					try
					{
						// InStr above 0 means "rundll32" appears anywhere in the lowercased
						// command line.
						if (p.commandLine != null && Strings.InStr(p.commandLine.ToLower(), "rundll32", CompareMethod.Binary) > 0)
						{
							string rundllTarget = GetRundllTarget(p.commandLine);
							if (rundllTarget != "")
							{
								p.ExecutablePath = rundllTarget;
								// The regex accepts a drive ("X:") or UNC ("\\server\share") root,
								// followed by one or more path segments and an extension. A target
								// that does not match, such as a bare "shell32.dll", is resolved
								// through PATH. An empty result from FindInPath falls through to
								// the unknown-path fallback below.
								if (p.ExecutablePath != "" && Strings.Trim((Regex.Match(p.ExecutablePath, @"([a-zA-Z]\:|\\\\[^\/\\:*^,?""<>|]+\\[^\/\\:*^,?""<>|]+)(\\[^\/\\:*^,?""<>|]+)+(\.[^\/\\:(0-9)*^[? %!,""<>|-]+)")).ToString()) == "")
									p.ExecutablePath = FindInPath(p.ExecutablePath);
							}
						}
					}catch(Exception e){Debug.LogException(e);}
					try
					{

                    // CreationDate arrives as a DMTF date string; when it is null, creationDate
                    // keeps its default value.
                    if (process["CreationDate"] != null)
                        p.creationDate = System.Management.ManagementDateTimeConverter.ToDateTime(Convert.ToString(process["CreationDate"]));
					}catch(Exception e){Debug.LogException(e);}
					try
					{
                    // With no path, the display path becomes "<name> [Unknown]", but IsPathUnknown
                    // is set only for pids above 4.
                    if (string.IsNullOrEmpty(p.executablePath))
								{
                                        p.executablePath = p.name + " [Unknown]";
										if(p.pid>4)
                                        p.IsPathUnknown = true;
                                }
					}catch(Exception e){Debug.LogException(e);}
                return p;
			}
			/// <summary>
			/// Returns the WMI process name, which is null if reading it failed.
			/// </summary>
			public override string ToString ()
			{
				return name;
			}
            /// <summary>
            /// Sequential layout matching the shell32 structure, with the two strings marshalled as
            /// fixed-length inline buffers. The bool parameter is ignored and exists only to give
            /// the struct an initializing constructor.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct SHFILEINFO
            {
                public SHFILEINFO(bool a)
                {
                    hIcon = IntPtr.Zero;
                    iIcon = 0;
                    dwAttributes = 0;
                    szDisplayName = null;
                    szTypeName = null;
                }
                public IntPtr hIcon;
                public int iIcon;
                public int dwAttributes;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string szDisplayName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szTypeName;
            };
            public enum SHGetFileInfoConstants : int
            {
                SHGFI_LARGEICON = 0x0,
                SHGFI_SMALLICON = 0x1
            }

            /// <summary>
            /// Values can be combined with bitwise OR; SHGFI_LARGEICON is 0, so large icons apply
            /// whenever SHGFI_SMALLICON is not set.
            /// </summary>
            [Flags]
            public enum FlagsN : int
            {
                SHGFI_DISPLAYNAME = 0x00000200,
                SHGFI_ICON = 0x00000100,
                SHGFI_LARGEICON = 0,
                SHGFI_SMALLICON = 0x00000001,
                SHGFI_SYSICONINDEX = 0x00004000,
                SHGFI_TYPENAME = 0x00000400,
                SHGFI_USEFILEATTRIBUTES = 0x00000010
            };
            /// <summary>
            /// Fills psfi according to uFlagsn; cbFileInfo is the size in bytes of the SHFILEINFO
            /// passed in.
            /// </summary>
            [DllImport("shell32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SHGetFileInfo([MarshalAs(UnmanagedType.VBByRefStr)]
            ref string pszPath, int dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, FlagsN uFlagsn);

        }
}
