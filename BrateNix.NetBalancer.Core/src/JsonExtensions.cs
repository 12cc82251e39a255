/*
 * Serializes to and from indented JSON, writing enums by name and leaving null members out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public static class JsonExtensions
{
    /// <summary>
    /// TypeNameHandling.All writes a $type entry naming the .NET type of each object, and FromJson
    /// uses such entries to choose the types it builds.
    /// </summary>
    private static readonly JsonSerializerSettings JsonSer = new JsonSerializerSettings()
    {
        TypeNameHandling = TypeNameHandling.All,
        NullValueHandling = NullValueHandling.Ignore,
        Formatting = Formatting.Indented,
        Converters = { new StringEnumConverter() }
    };

    public static string ToJson<T>(this T obj, bool typeToo = true)
    {
        if (typeToo)
        {
            return JsonConvert.SerializeObject(obj, JsonSer);
        }

        // Same as the shared settings but with no $type entries; FromJson still reads such text,
        // building the declared type T.
        var ss = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = {new StringEnumConverter()}
        };

        return JsonConvert.SerializeObject(obj, ss);
    }

    public static T FromJson<T>(this string value)
    {
        return JsonConvert.DeserializeObject<T>(value, JsonSer);
    }
}
