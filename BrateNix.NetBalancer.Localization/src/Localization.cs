using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

public interface ILocalizationListener
{
    void OnLanguageChanged();

    void Reset();
}

/// <summary>
///     Keeps track of the current language and of the objects that should be localized.
/// </summary>
/// <remarks>
///     Each language is stored as a .txt file in the Localization folder next to the entry assembly,
///     IE "English" maps to English.txt.
/// </remarks>
public static class LocalizationManager
{
    #region Private Members

    /// <summary>
    /// Listeners are notified in registration order. Registering the same one twice notifies it
    /// twice, and RemoveListener removes one entry.
    /// </summary>
    private static readonly List<ILocalizationListener> _localizeds = new List<ILocalizationListener>();

    private static string _language;

    #endregion

    static LocalizationManager()
    {
        // This is the language used until a caller sets Language. It selects English.txt.
        _language = "English";
    }

    /// <summary>
    ///     Notifies localized objects to reload their localization.
    /// </summary>
    /// <param name="language">
    ///     The language to which localization should be changed to. The names are the same as file names
    ///     that contain the localization. IE "English" will map to English.txt.
    /// </param>
    public static void NotifyListeners(string language)
    {
        _language = language;

        // Every listener is called on the calling thread. An exception from one stops the
        // remaining notifications.
        foreach (var localized in _localizeds)
            localized.OnLanguageChanged();
    }

    /// <summary>
    ///     Register an object which should be localized on occasion.
    /// </summary>
    /// <param name="localized">A class instance which would like associate itself with the localization.</param>
    public static void AddListener(ILocalizationListener localized)
    {
        _localizeds.Add(localized);
    }

    /// <summary>
    ///     Unsubscribes an object from receiving localization update notifications.
    /// </summary>
    /// <param name="localized">A localized instance which for which we should stop receiving notifications.</param>
    public static void RemoveListener(ILocalizationListener localized)
    {
        _localizeds.Remove(localized);
    }

    /// <summary>
    ///     Gets the available languages for which localization files exist.
    /// </summary>
    /// <returns>An array of languages, which correspond to file names as stored in the localization folder.</returns>
    public static string[] GetAvailableLanguages()
    {
        try
        {
            var directory = new DirectoryInfo(GetLocDirectory());
            var files = directory.GetFiles("*.txt");

            var languages = new string[files.Length];
            for (var i = 0; i < files.Length; i++)
            {
                languages[i] = files[i].Name;
                // The extension is cut off so the name matches what Language expects. For example,
                // "English.txt" becomes "English".
                if (string.IsNullOrEmpty(files[i].Extension) == false)
                    languages[i] = languages[i].Substring(0, languages[i].Length - files[i].Extension.Length);
            }

            return languages;
        }
        catch (Exception)
        {
            // A missing folder or any other failure yields an empty list instead of an exception.
            return new string[] { };
        }
    }

    public static String Language
    {
        get
        {
            return _language;
        }

        set
        {
            _language = value;
        }
    }

    public static string GetLanguageFilePath()
    {
        // The path is built from the current Language with no check that the file exists.
        return GetLocDirectory() + "\\" + _language + ".txt";
    }

    private static string GetLocDirectory()
    {
        // The folder is resolved from the entry assembly's location, not from the working
        // directory.
        var startupPath = Assembly.GetEntryAssembly().Location;
        var parentDirectory = Directory.GetParent(startupPath).FullName;
        return parentDirectory + "\\Localization";
    }
}
