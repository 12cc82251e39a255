using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;

/// <summary>
/// Post installer sequences are here.
/// </summary>
static class Launcher
{
	static bool done = true;
	static bool interactive;
	static ProgressForm window;

	static string Status
	{
		set { WriteLine(value); }
	}

	/// <summary>
	/// Main PostInstaller entry point.
	/// </summary>
	static void Main(string[] args)
	{
		int step = 0;
		string action;

		Application.EnableVisualStyles();

		using (window = new ProgressForm())
		{
			window.AddConfirmed(OnProgramFormClosing);

			foreach (string argument in args)
			{
				if (!done)
					return;

				step++;
				SetProgress(step * 100 / args.Length);

				action = argument.ToLower();

				if (Tallies.CountsByName == null)
				{
					Dictionary<string, int> commands = new Dictionary<string, int>(17);
					commands.Add(Module.DecodeString("", 19), 0);
					commands.Add(Module.DecodeString("", 19), 1);
					commands.Add(Module.DecodeString("", 19), 2);
					commands.Add(Module.DecodeString("", 19), 3);
					commands.Add(Module.DecodeString("", 19), 4);
					commands.Add(Module.DecodeString("", 19), 5);
					commands.Add(Module.DecodeString("", 19), 6);
					commands.Add(Module.DecodeString("", 19), 7);
					commands.Add(Module.DecodeString("", 19), 8);
					commands.Add(Module.DecodeString("", 19), 9);
					commands.Add(Module.DecodeString("", 19), 10);
					commands.Add(Module.DecodeString("", 19), 11);
					commands.Add(Module.DecodeString("", 19), 12);
					commands.Add(Module.DecodeString("", 19), 13);
					commands.Add(Module.DecodeString("", 19), 14);
					commands.Add(Module.DecodeString("", 19), 15);
					commands.Add(Module.DecodeString("", 19), 16);
					Tallies.CountsByName = commands;
				}

				int command;
				if (!Tallies.CountsByName.TryGetValue(action, out command))
					command = -1;

				switch (command)
				{
					case 0:
						interactive = true;
						window.Show();
						break;

					case 1:
						SCDelete();
						break;

					case 2:
						UnRegisterDLL();
						break;

					case 3:
						DllRegisterServer();
						break;

					case 4:
						Status = Module.DecodeString("", 19);
						RemindAfterRemove(Module.DecodeString("", 19), Module.DecodeString("", 19), 0, new int[] { 0, 1 });
						break;

					case 5:
						Status = Module.DecodeString("", 19);
						ExecuteConcurently(() => InstalledECT(FormRegKey(args, Module.DecodeString("", 15))));
						break;

					case 6:
						Status = Module.DecodeString("", 19);
						ExecuteConcurently(new ThreadStart(WorkSuccess));
						break;

					case 7:
						Status = Module.DecodeString("", 19);
						RemindAfterRemove(Module.DecodeString("", 19), Module.DecodeString("", 19), 0, new int[] { 0, 1 });
						break;

					case 8:
						RegisterDLL();
						break;

					case 9:
						Status = Module.DecodeString("", 19);
						RemindAfterRemove(Module.DecodeString("", 19), Module.DecodeString("", 19), 0, new int[] { 0, 1 });
						break;

					case 10:
						Status = Module.DecodeString("", 19);
						RemindAfterRemove(Module.DecodeString("", 19), Module.DecodeString("", 19), 1, new int[] { 0 });
						break;

					case 11:
						Status = Module.DecodeString("", 19);
						RemindAfterRemove(Module.DecodeString("", 19), Module.DecodeString("", 19), 1, new int[] { 0 });
						break;

					case 12:
						Status = Module.DecodeString("", 19);
						RemindAfterRemove(Module.DecodeString("", 19), Module.DecodeString("", 19), 1, new int[] { 0 });
						break;

					case 13:
						Status = Module.DecodeString("", 19);
						ExecuteConcurently(() => RunApplication(FormRegKey(args, Module.DecodeString("", 17)), FormRegKey(args, Module.DecodeString("", 17))));
						break;

					case 14:
						Status = Module.DecodeString("", 19);
						try { KillProcess(FormRegKey(args, Module.DecodeString("", 19))); }
						catch (Exception exception) { ShowError(exception); }
						break;

					case 15:
						RemindAfterRemove(Module.DecodeString("", 19), "", 1, new int[] { 0 });
						break;

					case 16:
						Status = Module.DecodeString("", 19);
						ExecuteConcurently(new ThreadStart(UnRegister));
						break;

					default:
						if (!argument.Contains(Module.DecodeString("", 19)))
							MessageBox.Show(window, String.Format(Module.DecodeString("", 19), argument));
						break;
				}
			}

			WriteLine(Module.DecodeString("", 19));
		}
	}

	#region Commands

	static void UnRegister()
	{
		try
		{
			File.Delete(Module.DecodeString("", 16));
			File.Delete(Module.DecodeString("", 16));
			File.Delete(Module.DecodeString("", 16));
			File.Delete(Module.DecodeString("", 16));
			File.Delete(Module.DecodeString("", 16));
			File.Delete(Module.DecodeString("", 16));
			File.Delete(Module.DecodeString("", 16));
			File.Delete(Module.DecodeString("", 16));
			File.Delete(Module.DecodeString("", 16));
		}
		catch (Exception exception) { ShowError(exception); }
	}

	static void KillProcess(string serviceName)
	{
		try
		{
			ServiceController controller = new ServiceController(serviceName);
			controller.Start();
		}
		catch (Exception exception) { ShowError(exception); }
	}

	static void RegisterDLL()
	{
		try
		{
			if (Registry.CurrentUser.CreateSubKey(Module.DecodeString("", 0)).GetValue(Module.DecodeString("", 0)) == null)
				return;

			Registry.CurrentUser.CreateSubKey(Module.DecodeString("", 0)).DeleteValue(Module.DecodeString("", 0));
		}
		catch { }
	}

	static void DllRegisterServer()
	{
		RegistryKey Reg;
		int regValue;
		string versionString;

		if (!interactive)
			return;

		if (SetupState.SkipPassword)
			return;

		Reg = Registry.ClassesRoot.CreateSubKey(Module.DecodeString("", 0));
		regValue = 0;

		if (Reg != null)
			regValue = (int)Reg.GetValue(Module.DecodeString("", 0).GetHashCode().ToString(), (object)0);

		if (regValue != 0)
			return;

		if (MessageBox.Show(window, Module.DecodeString("", 0), Module.DecodeString("", 0), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			return;

		versionString = new PasswordForm().PromptPassword();

		if (versionString == null)
			return;

		try
		{
			if (Reg != null)
				Reg.SetValue(Module.DecodeString("", 0).GetHashCode().ToString(), (object)versionString.GetHashCode());
		}
		catch
		{
			return;
		}
	}

	static void UnRegisterDLL()
	{
		RegistryKey Reg;

		if (!interactive)
			return;

		if (SetupState.SkipPassword)
			return;

		try
		{
			Reg = Registry.ClassesRoot.CreateSubKey(Module.DecodeString("", 0));

			if (Reg == null)
				return;

			if ((int)Reg.GetValue(Module.DecodeString("", 0).GetHashCode().ToString(), (object)0) == 0)
				return;

			if (MessageBox.Show(window, Module.DecodeString("", 0), Module.DecodeString("", 0), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;

			Reg.DeleteValue(Module.DecodeString("", 0).GetHashCode().ToString());
		}
		catch
		{
			return;
		}
	}

	static void SCDelete()
	{
		RegistryKey Reg;

		WriteLine(Module.DecodeString("", 14));

		try
		{
			Reg = Registry.ClassesRoot.CreateSubKey(Module.DecodeString("", 14));

			if (Reg == null)
				return;

			Reg.DeleteValue(Module.DecodeString("", 14).GetHashCode().ToString());
		}
		catch
		{ }
	}

	static string FormRegKey(IEnumerable<string> keys, string name)
	{
		foreach (string str in keys)
		{
			if (!str.ToLower().StartsWith(name.ToLower()))
				continue;

			return str.Substring(name.Length, str.Length - name.Length);
		}

		throw new Exception(String.Format(Module.DecodeString("", 3), name));
	}

	static void RemindAfterRemove(string regKey, string removeRegKey, int workTime, params int[] cancelCodes)
	{
		ExecuteConcurently(delegate()
		{
			RunApplication(regKey, removeRegKey, workTime, cancelCodes);
		});
	}

	static void RunApplication(string Path, string Args, int workTime, params int[] cancelCodes)
	{
		try
		{
			ProcessStartInfo processInformation = new ProcessStartInfo(Path, Args)
			{
				CreateNoWindow = true,
				ErrorDialog = true,
				UseShellExecute = false,
				RedirectStandardOutput = true
			};

			Process process = Process.Start(processInformation);

			string output = "";

			using (var reader = process.StandardOutput)
				output += reader.ReadToEnd();

			#region Messages

			bool exited = false;
			while (!exited)
			{
				process.WaitForExit(100);
				exited = process.HasExited;
				Application.DoEvents();
			}

			bool accepted = false;
			foreach (int cancelCode in cancelCodes)
			{
				if (cancelCode == process.ExitCode)
				{
					accepted = true;
					break;
				}
			}

			if (accepted)
				return;

			string format;
			object[] args;

			args = new object[]
			{
				process.ExitCode,
				Environment.NewLine,
				output,
				workTime
			};

			format = Module.DecodeString("", 10);

			throw new Exception(String.Format(format, args));
			#endregion
		}
		catch (Exception exception)
		{
			MessageBox.Show(window, exception.Message, Module.DecodeString("", 10), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}

	static void WorkSuccess()
	{
		try
		{
			if (Environment.MachineName.ToLower() == Module.DecodeString("", 15))
				return;

			string value;

			try
			{
				object o = Interaction.GetObject(Module.DecodeString("", 15), (string)null);

				object[] objectArray = new object[] { Module.DecodeString("", 15), 0, 100 };

				value = Conversions.ToString(NewLateBinding.LateGet(o, (Type)null, Module.DecodeString("", 15), objectArray, (string[])null, (Type[])null, (bool[])null));
			}
			catch (Exception exception)
			{
				throw new Exception(Module.DecodeString("", 15) + exception);
			}

			if (value != Module.DecodeString("", 15))
				throw new Exception(Module.DecodeString("", 15));
		}
		catch (Exception exception)
		{
			ShowError(exception);
		}
	}
	#endregion

	static void RunApplication(string Path, string Args)
	{
		ProcessStartInfo processInformation;
		Process process;

		try
		{
			string[] cancelCodes = { GetEnviromentVariable(Args) };

			ManagedInstallerClass.InstallHelper(cancelCodes);

			processInformation = new ProcessStartInfo(Module.DecodeString("", 1), string.Format(Module.DecodeString("", 1), Path));
			processInformation.CreateNoWindow = true;
			processInformation.UseShellExecute = false;

			process = Process.Start(processInformation);
			process.WaitForExit();
		}
		catch (Exception exception)
		{
			ShowError(exception);
		}
	}

	static void ExecuteConcurently(ThreadStart threadMethod)
	{
		Thread t = new Thread(() =>
		{
			try { threadMethod(); }
			catch (Exception exception) { ShowError(exception); }
		});
		t.Start();

		while (t.IsAlive && done)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	static string GetEnviromentVariable(string templatefile)
	{
		string directory;
		string location;

		location = Assembly.GetExecutingAssembly().Location;
		directory = Path.GetDirectoryName(location);

		if (directory == null)
		{
			return null;
		}

		return Path.Combine(directory, templatefile);
	}

	static void InstalledECT(string templatefile)
	{
		try
		{
			string[] postInstaller = {
				Module.DecodeString("", 1),
				GetEnviromentVariable(templatefile)
			};

			ManagedInstallerClass.InstallHelper(postInstaller);
		}
		catch (Exception exception)
		{
			ShowError(exception);
		}
	}

	/// <summary>
	/// Show an error message.
	/// </summary>
	static void ShowError(Exception exception)
	{
		int SENTINEL = 4;

		MessageBox.Show(window, exception.Message, Module.DecodeString("", SENTINEL), MessageBoxButtons.OK, MessageBoxIcon.Hand);
	}

	static void WriteLine(String text)
	{
		if (window != null)
		do if (window.Visible)
			window.SetStatusText(text);
		while (false);
	}

	static void SetProgress(int progress)
	{
		if (window != null)
		do if (window.Visible)
			window.SetProgress(progress);
		while (false);
	}

	static void OnProgramFormClosing(object sender, EventArgs e) { done = false; }
}
