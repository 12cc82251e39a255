/*
 * Translates UI strings by numeric id. LoadLocalizationFile reads lines of the form "id text",
 * strips // comments and fills a shared id-to-text map. Localize, an extension on the fallback
 * text, returns the mapped text when the id is present and the fallback otherwise.
 * GetAvailableLanguages lists the .txt files in the Localization folder beside the entry assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

public static class Localizer
{
    private static Dictionary<int, string> strings;
    private static string language = "English";

    public static string Language
    {
        get { return language; }
        set { language = value; }
    }

    public static void LoadLocalizationFile(string path)
    {
        try
        {
            string text;
            using (StreamReader reader = new StreamReader(path))
            {
                text = reader.ReadToEnd();
            }
            // Line endings become CRLF, so splitting on LF leaves a trailing CR that the later
            // Trim calls remove.
            text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            ParseLocalization(text);
        }
        catch (Exception ex)
        {
            // Read, parse and duplicate-id failures are only printed, and a duplicate leaves in
            // place the entries parsed before it.
            Console.WriteLine(ex.ToString());
        }
    }

    private static void ParseLocalization(string text)
    {
        List<string> lines = new List<string>();
        lines.AddRange(text.Split(new string[] { "\n" }, int.MaxValue, StringSplitOptions.RemoveEmptyEntries));

        int index = 0;
        while (index < lines.Count)
        {
            try
            {
                string line = lines[index].Trim();
                // Removes whole-line comments and cuts trailing ones; a "//" inside a translation
                // also cuts the rest of that line.
                if (line.StartsWith("//"))
                {
                    lines.RemoveAt(index);
                    continue;
                }
                if (line.Contains("//"))
                {
                    lines[index] = line.Substring(0, line.IndexOf("//", StringComparison.Ordinal)).Trim();
                }
                index++;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        strings = new Dictionary<int, string>();
        foreach (string rawLine in lines)
        {
            string line = rawLine.Trim();
            // A bare four-character line maps its id to an empty string without the duplicate
            // check, so "1042" stores 1042 with "".
            if (line.Length == 4)
            {
                strings[int.Parse(line)] = "";
            }
            else
            {
                int spaceIndex = line.IndexOf(' ');
                if (line.Length != 0)
                {
                    // The id is the prefix before the first space at index 3 or 4. For example,
                    // "1042 Save as" parses "1042 " (int.Parse accepts the trailing space) and
                    // stores "Save as", with literal \r\n escapes turned into newlines. Lines with
                    // the space elsewhere are ignored.
                    if (spaceIndex == 3 || spaceIndex == 4)
                    {
                        int id = int.Parse(line.Substring(0, spaceIndex + 1));
                        if (strings.ContainsKey(id))
                            throw new ApplicationException(string.Format("Localization ID {0} is repeating", id));

                        strings[id] = line.Substring(spaceIndex + 1).Replace("\\r\\n", Environment.NewLine);
                    }
                }
            }
        }
    }

    public static string Localize(this string text, int id, params object[] args)
    {
        try
        {
            if (strings != null && strings.ContainsKey(id))
                return Format(strings[id], args);

            return Format(text, args);
        }
        catch
        {
            return Format(text, args);
        }
    }

    public static string[] GetAvailableLanguages()
    {
        try
        {
            FileInfo[] files = new DirectoryInfo(GetLocalizationFolder()).GetFiles("*.txt");
            string[] names = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                names[i] = files[i].Name;
                if (!string.IsNullOrEmpty(files[i].Extension))
                    names[i] = names[i].Substring(0, names[i].Length - files[i].Extension.Length);
            }
            return names;
        }
        catch
        {
            return new string[0];
        }
    }

    private static string GetLocalizationFolder()
    {
        return Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName + "\\Localization";
    }

    private static string Format(string text, params object[] args)
    {
        try
        {
            // Without arguments the text is returned as is, so braces are not read as format
            // items; a format error also returns the raw text.
            return args.Length != 0 ? string.Format(text, args) : text;
        }
        catch
        {
            return text;
        }
    }
}
