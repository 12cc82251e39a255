/*
 * Saves and loads application data as JSON or XML, either one optionally inside a zip archive, and
 * wraps the Windows file dialogs around this. Saving picks the format from the file extension.
 * Loading a local path does the same, while loading an http, https, ftp or ftps address downloads
 * the bytes and tries JSON, zipped JSON, XML and zipped XML in turn. All JSON goes through one
 * shared serializer that writes type names and checks them on read through DataTypesBinder. The
 * save dialog stores the chosen path in the registry, and the load dialog starts from it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

public static class DataStorer
{
    /// <summary>
    /// Filter entries are label and pattern pairs separated by pipes; index 1 of the dialog filter
    /// is the first pair, JSON.
    /// </summary>
    public const string FileDialogFilter = "JSON Format (*.json)|*.json|JSON Compressed (*.json.zip)|*.json.zip|XML Format (*.xml)|*.xml|XML Compressed (*.xml.zip)|*.xml.zip|All Files (*.*)|*.*";

    private static readonly JsonSerializer Serializer;

    static DataStorer()
    {
        // TypeNameHandling.All writes a type name for every object, so derived types come back as
        // themselves; the binder set here is what limits which names a loaded file may use.
        JsonSerializer serializer = new JsonSerializer
        {
            TypeNameHandling = TypeNameHandling.All,
            SerializationBinder = new DataTypesBinder(),
            Formatting = Newtonsoft.Json.Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore
        };
        // Enums are written by name rather than number, and null members are left out of the
        // output entirely.
        serializer.Converters.Add(new StringEnumConverter());
        Serializer = serializer;
    }

    /// <summary>
    /// Lets the type names of a loaded file name only the types of stored data: this assembly's
    /// types, enums, primitives, strings, Guids, times, and arrays and generic collections of them.
    /// </summary>
    private sealed class DataTypesBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// The base binder resolves the name first; only its result is checked, and a rejected type
        /// aborts the whole deserialization.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = base.BindToType(assemblyName, typeName);
            if (!IsDataType(type))
                throw new JsonSerializationException(string.Format("Type not allowed in stored data: {0}", type));
            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type, so int[][] passes through two recursive steps
        /// down to int.
        /// </summary>
        private static bool IsDataType(Type type)
        {
            if (type.IsArray)
                return IsDataType(type.GetElementType());
            // A generic type passes only if its definition qualifies and every type argument does
            // too: List<int> passes (System.Collections.Generic, primitive int), while a
            // dictionary with a value type from another library fails.
            if (type.IsGenericType)
                return (type.Assembly == typeof(DataStorer).Assembly || type.Namespace == "System.Collections.Generic" || type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    && Array.TrueForAll(type.GetGenericArguments(), IsDataType);
            return type.Assembly == typeof(DataStorer).Assembly || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal);
        }
    }

    /// <summary>
    /// Never throws unless throwOnError is set; otherwise any failure, including a missing file,
    /// yields defaultValue.
    /// </summary>
    public static T Load<T>(string path, T defaultValue = default(T), bool throwOnError = false)
    {
        string upperPath = path.Trim().ToUpperInvariant();
        try
        {
            if (upperPath.StartsWith("HTTP:") || upperPath.StartsWith("HTTPS:") || upperPath.StartsWith("FTP:") || upperPath.StartsWith("FTPS:"))
            {
                // HttpWebRequest also covers https; FTP addresses get an FtpWebRequest and keep
                // its default method.
                WebRequest request = WebRequest.Create(path);
                HttpWebRequest httpRequest = request as HttpWebRequest;
                if (httpRequest != null)
                    httpRequest.Method = "GET";
                using (Stream responseStream = request.GetResponse().GetResponseStream())
                {
                    if (responseStream == null)
                        return defaultValue;

                    byte[] data;
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        // The whole response is buffered first because Deserialize needs a
                        // seekable stream it can rewind between format attempts.
                        responseStream.CopyTo(buffer);
                        data = buffer.ToArray();
                    }
                    // Remote data has no trusted extension, so the byte-based overload guesses the
                    // format instead of going through LoadFromFile.
                    return Load(data, defaultValue, throwOnError);
                }
            }

            // Exceptions from LoadFromFile land in the catch below, so a corrupt local file
            // behaves like any other failure.
            if (File.Exists(path))
                return LoadFromFile<T>(path);
        }
        catch (Exception)
        {
            if (throwOnError)
                throw;
            return defaultValue;
        }

        // This exception is raised outside the try, so with throwOnError it reaches the caller
        // instead of being turned into defaultValue.
        if (throwOnError)
            throw new ApplicationException(string.Format("File does not exist: {0}", path));

        return defaultValue;
    }

    public static T Load<T>(byte[] data, T defaultValue, bool throwOnError)
    {
        try
        {
            return Deserialize<T>(data);
        }
        catch (Exception)
        {
            if (throwOnError)
                throw;
            return defaultValue;
        }
    }

    /// <summary>
    /// Tries four formats in a fixed order (JSON, zipped JSON, XML, zipped XML), rewinding to
    /// position 0 before each retry; the last attempt's exception propagates if all fail.
    /// </summary>
    private static T Deserialize<T>(byte[] data)
    {
        using (MemoryStream stream = new MemoryStream(data))
        {
            try
            {
                // The final true leaves the MemoryStream open when the reader is disposed; without
                // it the rewind below would hit a closed stream and the fallbacks could not run.
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                using (JsonReader jsonReader = new JsonTextReader(reader))
                {
                    return (T)Serializer.Deserialize(jsonReader, typeof(T));
                }
            }
            catch (Exception)
            {
                try
                {
                    stream.Position = 0L;
                    // The true argument again keeps the underlying stream open so the XML attempts
                    // can still rewind it.
                    using (ZipInputStream zip = new ZipInputStream(stream, true))
                    {
                        // Only the first entry of the archive is read; any others are ignored.
                        zip.GetNextEntry();
                        using (StreamReader reader = new StreamReader(zip))
                        using (JsonReader jsonReader = new JsonTextReader(reader))
                        {
                            return (T)Serializer.Deserialize(jsonReader, typeof(T));
                        }
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        stream.Position = 0L;
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                        {
                            return (T)xmlSerializer.Deserialize(reader);
                        }
                    }
                    catch (Exception)
                    {
                        // As the last fallback this one needs no leave-open flag, because nothing
                        // reads the stream afterwards.
                        stream.Position = 0L;
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                        using (ZipInputStream zip = new ZipInputStream(stream))
                        {
                            zip.GetNextEntry();
                            using (StreamReader reader = new StreamReader(zip))
                            {
                                return (T)xmlSerializer.Deserialize(reader);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false both when the user cancels and when saving fails; failures are reported rather
    /// than thrown.
    /// </summary>
    public static bool ShowSaveDialog(string title, object data)
    {
        try
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = title,
                Filter = FileDialogFilter,
                FilterIndex = 1,
                RestoreDirectory = true
            };
            if (dialog.ShowDialog() != DialogResult.OK)
                return false;

            string fileName = dialog.FileName;
            // The path is stored before saving, so it is remembered even if SaveToFile then
            // throws.
            RegistrySettings.SetValue<string>("LastSavePath", fileName);
            SaveToFile(data, fileName);
            return true;
        }
        catch (Exception ex)
        {
            ErrorReporter2.ReportException(ex, "", true, true, "ShowSaveDialog", "C:\\wrk\\bratenix\\netb\\deskapp\\src\\BrateNix.NetBalancer.Core\\Utils\\DataStorer.cs", 165);
            return false;
        }
    }

    /// <summary>
    /// The callback runs only after OK, and exceptions thrown by the callback are caught and
    /// reported here as well.
    /// </summary>
    public static void ShowLoadDialog(string title, Action<string> onFileSelected)
    {
        try
        {
            // Pre-fills the dialog with the file name and folder from the last save, if one was
            // recorded.
            string lastPath = RegistrySettings.GetValue<string>("LastSavePath", string.Empty, true);
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = title,
                FileName = Path.GetFileName(lastPath)
            };
            if (!string.IsNullOrEmpty(lastPath))
                dialog.InitialDirectory = Path.GetDirectoryName(lastPath);

            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            onFileSelected(dialog.FileName);
        }
        catch (Exception ex)
        {
            ErrorReporter2.ReportException(ex, "", true, true, "ShowLoadDialog", "C:\\wrk\\bratenix\\netb\\deskapp\\src\\BrateNix.NetBalancer.Core\\Utils\\DataStorer.cs", 196);
        }
    }

    /// <summary>
    /// The order of checks matters: the compound ".xml.zip" and ".json.zip" must be tested before
    /// the bare ".zip", or "rules.json.zip" would be written as zipped XML.
    /// </summary>
    internal static void SaveToFile(object data, string path)
    {
        if (path.ToLowerInvariant().EndsWith(".xml.zip"))
        {
            SaveXmlZip(data, path);
            return;
        }
        if (path.ToLowerInvariant().EndsWith(".xml"))
        {
            SaveXml(data, path);
            return;
        }
        if (path.ToLowerInvariant().EndsWith(".json.zip"))
        {
            SaveJsonZip(data, path);
            return;
        }
        if (path.ToLowerInvariant().EndsWith(".json"))
        {
            SaveJson(data, path);
            return;
        }
        // Any other archive name, such as "rules.zip", falls back to zipped XML.
        if (path.ToLowerInvariant().EndsWith(".zip"))
        {
            SaveXmlZip(data, path);
            return;
        }
        // Paths with no recognised extension, such as "rules.txt", are refused on save, although
        // LoadFromFile would still try to read them as zipped XML.
        throw new NotSupportedException(path);
    }

    private static void SaveXmlZip(object data, string path)
    {
        using (ZipOutputStream zip = new ZipOutputStream(path))
        {
            // The entry is named after the archive minus ".zip", so "rules.xml.zip" holds an entry
            // "rules.xml".
            string entryName = new FileInfo(path).Name.Replace(".zip", "");
            zip.PutNextEntry(entryName);
            // The serializer is built from the runtime type, whereas loading uses the requested T.
            XmlSerializer xmlSerializer = new XmlSerializer(data.GetType());
            using (StreamWriter writer = new StreamWriter(zip))
            {
                xmlSerializer.Serialize(writer, data);
            }
        }
    }

    private static void SaveXml(object data, string path)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(data.GetType());
        using (StreamWriter writer = new StreamWriter(path, false))
        {
            xmlSerializer.Serialize(writer, data);
        }
    }

    private static void SaveJsonZip(object data, string path)
    {
        using (ZipOutputStream zip = new ZipOutputStream(path))
        {
            string entryName = new FileInfo(path).Name.Replace(".zip", "");
            zip.PutNextEntry(entryName);
            using (StreamWriter writer = new StreamWriter(zip))
            using (JsonWriter jsonWriter = new JsonTextWriter(writer))
            {
                Serializer.Serialize(jsonWriter, data);
            }
        }
    }

    private static void SaveJson(object data, string path)
    {
        using (StreamWriter writer = new StreamWriter(path, false))
        using (JsonWriter jsonWriter = new JsonTextWriter(writer))
        {
            Serializer.Serialize(jsonWriter, data);
        }
    }

    /// <summary>
    /// Uses the same extension order as SaveToFile, so a file saved under a given name loads with
    /// the matching reader.
    /// </summary>
    private static T LoadFromFile<T>(string path)
    {
        string lowerPath = path.ToLowerInvariant();
        if (lowerPath.EndsWith(".xml.zip"))
            return LoadXmlZip<T>(path);
        if (lowerPath.EndsWith(".xml"))
            return LoadXml<T>(path);
        if (lowerPath.EndsWith(".json.zip"))
            return LoadJsonZip<T>(path);
        if (lowerPath.EndsWith(".json"))
            return LoadJson<T>(path);
        // Anything not matching a known extension, including a bare ".zip", is read as zipped XML.
        return LoadXmlZip<T>(path);
    }

    private static T LoadXml<T>(string path)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        // The false argument turns off byte-order-mark detection for this reader; LoadJson keeps
        // detection on.
        using (StreamReader reader = new StreamReader(path, false))
        {
            return (T)xmlSerializer.Deserialize(reader);
        }
    }

    private static T LoadXmlZip<T>(string path)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        using (ZipInputStream zip = new ZipInputStream(path))
        {
            zip.GetNextEntry();
            using (StreamReader reader = new StreamReader(zip))
            {
                return (T)xmlSerializer.Deserialize(reader);
            }
        }
    }

    private static T LoadJsonZip<T>(string path)
    {
        using (ZipInputStream zip = new ZipInputStream(path))
        {
            zip.GetNextEntry();
            using (StreamReader reader = new StreamReader(zip))
            using (JsonReader jsonReader = new JsonTextReader(reader))
            {
                return (T)Serializer.Deserialize(jsonReader, typeof(T));
            }
        }
    }

    private static T LoadJson<T>(string path)
    {
        using (StreamReader reader = new StreamReader(path))
        using (JsonReader jsonReader = new JsonTextReader(reader))
        {
            return (T)Serializer.Deserialize(jsonReader, typeof(T));
        }
    }
}
