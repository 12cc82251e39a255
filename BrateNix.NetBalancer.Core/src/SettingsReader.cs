using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;

/// <summary>
/// The service's settings kept in its database's settings table.
/// </summary>
public static class SettingsReader
{
    public static T GetSetting<T>(string name, T defaultValue)
    {
        // The whole settings table is loaded and waited for on the calling thread each call. The
        // first exact name match wins.
        var setting = FSharpAsync.RunSynchronously(Database.GetEvents(), null, null).FirstOrDefault(p => p.Item1 == name);
        if (setting == null || setting.Item2 == null)
            return defaultValue;
        // A stored value that cannot become T, such as non-numeric text for int, makes ChangeType
        // throw.
        return (T)Convert.ChangeType(setting.Item2, typeof(T));
    }

    public static Task<int> SetSetting<T>(string name, T value)
    {
        return Database.SaveSetting(name, value);
    }

    public static Task<int> DeleteAll()
    {
        return Database.ResetSettings();
    }
}
