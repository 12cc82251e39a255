using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

/// <summary>
///     Handles the actual loading and mapping of localization code to the localization file.
/// </summary>
/// <remarks>
///     Localization is done by mapping an integer constant to its localized counterpart in a text with
///     the format:
///
///     1234 String id 1234 is here!
///     12345 String ID 12345 is here!
///
///     ID must consist of four or five decimal digits, without whitespace padding. Anything after the first
///     space after the ID will be considered as the message. Lines starting with "//" are ignored.
///
///     "This is a fallback string".Localize(12345); // Returns "String ID 12345 is here!"
/// </remarks>
public static class LocalizedText
{
    #region Private Methods

    /// <summary>
    ///     Helper method that loads in an embedded assembly resource
    /// </summary>
    /// <param name="resourceName">The resource name to load, eg "MyApp.Resources.English.txt"</param>
    /// <returns>The resource data, or an exception.</returns>
    private static string LoadResource(Assembly assembly, string resourceName)
    {
        // Determine path     
        var stream = assembly.GetManifestResourceStream(resourceName);

        if (stream == null)
        {
            throw new ApplicationException(String.Format("Resource {0} not found.", resourceName));
        }

        // Open a StreamReaded to the specified resource  
        var reader = new StreamReader(stream);

        // Return the text        
        string text = reader.ReadToEnd();

        // Close the reader 
        reader.Close();           

        return text;
    }
    #endregion

    public static void LoadFromFile(string file)
    {
        try
        {
            string text;
            using (System.IO.StreamReader reader = new System.IO.StreamReader(file))
            {
                text = reader.ReadToEnd();
            }
            // The text is first folded to "\n" and then expanded to "\r\n", so mixed line endings
            // end up uniform and no "\r\r\n" appears.
            text = text.Replace("\r\n", "\n");
            text = text.Replace("\n", "\r\n");
            Process(text);
        }
        catch (Exception e)
        {
            // Any load failure is only written to the console. The previous map, or the partly
            // filled new one, stays in use.
            Console.WriteLine(e.ToString());
        }
    }

    public static void LoadFromResource(Assembly assembly, string file)
    {
        try
        {
            string text = LoadResource(assembly, file);
            Process(text);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }
    }


    private static void Process(string text)
    {
        List<string> texts = new List<string>();
        // Blank lines vanish here. A leftover "\r" at a line end is removed later by Trim.
        texts.AddRange(text.Split(new string[] { "\n" }, int.MaxValue, StringSplitOptions.RemoveEmptyEntries));
        int i = 0;
        while (i < texts.Count)
        {
            try
            {
                string str = texts[i].Trim();
                // Whole-line comments are removed from the list without advancing i, so the next
                // line moves into the same slot.
                if (str.StartsWith("//"))
                {
                    texts.RemoveAt(i);
                    continue;
                }
                else if (str.Contains("//"))
                {
                    // Trailing comments are cut at the first "//", so a message cannot contain
                    // "//". For example, "1234 Hi // note" becomes "1234 Hi".
                    texts[i] = str.Substring(0, str.IndexOf("//")).Trim();
                }
                i++;
            }
            catch (Exception  e)
            {
                Console.WriteLine(e);
            }
        }

        // The map is replaced before parsing. If a later line throws (a bad ID or a duplicate),
        // the caller catches it and the entries parsed so far stay loaded.
        stringMap = new Dictionary<int, string>();

        foreach (var text1 in texts)
        {
            var trimesdText = text1.Trim();

            // Allow 4-character (empty) entries
            if (trimesdText.Length == 4)
            {
                // A line of exactly four characters is a bare ID with an empty message. If the
                // four characters are not digits, int.Parse throws and parsing stops.
                stringMap[int.Parse(trimesdText)] = "";
                continue;
            }

            // Find the first empty character
            var firstEmptyCharPosition = trimesdText.IndexOf(' ');

            // If the string has at least one contents
            if (trimesdText.Length == 0)
                continue;

            // Parse the first characters from the start of the string
            if (firstEmptyCharPosition != 3 && firstEmptyCharPosition != 4)
                continue;

            // The substring keeps the trailing space, which int.Parse accepts. For "1234 Hello",
            // the space is at index 4, the ID parses as 1234 and the message is "Hello".
            var id = int.Parse(trimesdText.Substring(0, firstEmptyCharPosition + 1));

            // A repeated ID aborts the whole load. It is not overwritten.
            if (stringMap.ContainsKey(id))
                throw new ApplicationException(string.Format("Localization ID {0} is repeating", id));

            // A literal backslash-r-backslash-n written in the file becomes a real line break in
            // the message.
            stringMap[id] = trimesdText.Substring(firstEmptyCharPosition + 1).Replace("\\r\\n", Environment.NewLine);
        }
    }

    /// <summary>
    ///     Represents a mapping of integers to localized strings, where usually <c>i</c> should be 0-based, and the value of pair
    ///     containing <c>i</c> is its localized remapping.
    /// </summary>
    private static Dictionary<int, string> stringMap;

    /// <summary>
    ///     Tries to localize a number to a string, if a map has been loaded. If the number does not match to anything,
    ///     the fallback message will be used instead. The result is formatted with <c>string.Format</c> when
    ///     arguments are given.
    /// </summary>
    /// <param name="i">The integer which identifies the localized string.</param>
    /// <param name="fallback">The message to use if localization is not present or it couldn't match the state.</param>
    /// <returns>The localized string or a fallback string.</returns>
    public static string Localize(this string fallback, int i, params object[] arguments)
    {
        try
        {
            // A missing map or unknown ID falls back to the caller's text, and formatting is
            // applied either way.
            if (stringMap != null && stringMap.ContainsKey(i))
                return FormatString(stringMap[i], arguments);

            return FormatString(fallback, arguments);
        }
        catch
        {
            return FormatString(fallback, arguments);
        }
    }

    /// <summary>
    ///     Tries to localize a number using <c>fallback</c> as the fallback message.
    /// </summary>
    /// <param name="i">THe integer which identifies the localized string.</param>
    /// <returns>The localized string or the <c>fallback</c> string.</returns>
    public static string LocalizeById(int i, string fallback)
    {
        // No arguments are passed, so the text is never run through string.Format.
        return Localize(fallback, i);
    }

    private static string FormatString(string format, params object[] arguments)
    {
        try
        {
            // Without arguments the text is returned as is, so braces in it need no escaping.
            if (arguments.Length > 0)
                return string.Format(format, arguments);

            return format;
        }
        catch
        {
            // A format error, such as a placeholder beyond the arguments, returns the unformatted
            // text instead of throwing.
            return format;
        }
    }
}
