namespace BrateNix.Ellipter.UI
{
	using System.ComponentModel;
	using Microsoft.Win32;

	/// <summary>
	/// The key generator's settings, kept in the user's registry as invariant text.
	/// </summary>
	internal static class SettingsManager
	{
		private const string KeyPath = @"Software\BrateNix\Ellipter";

		public static T Get<T>(string name, T defaultValue)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
			{
				var text = key == null ? null : key.GetValue(name) as string;
				if (text == null)
					return defaultValue;
				return (T) TypeDescriptor.GetConverter(typeof (T)).ConvertFromInvariantString(text);
			}
		}

		public static void Set<T>(string name, T value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
			{
				key.SetValue(name, TypeDescriptor.GetConverter(typeof (T)).ConvertToInvariantString(value));
			}
		}
	}
}
