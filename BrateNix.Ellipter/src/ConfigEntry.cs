/// <summary>
/// Holds a named, scoped configuration value whose text is turned into a byte array when the entry
/// is built, and offers seven static factories for fixed entries. Each factory property builds a
/// new instance on every read, so two reads never yield the same object.
/// </summary>
internal class ConfigEntry
{
    public KeyScope Scope
    {
        get
        {
            return scope;
        }
        private set
        {
            scope = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        private set
        {
            name = value;
        }
    }

    /// <summary>
    /// Private, so entries can only come from the static properties below. The text is wrapped in a
    /// TextBuffer and passed to Protector.pv, and only the returned bytes are kept, not the text
    /// itself.
    /// </summary>
    private ConfigEntry(KeyScope entryScope, string entryName, string text)
    {
        Data = Protector.pv(new TextBuffer(text));
        Scope = entryScope;
        Name = entryName;
    }

    public static ConfigEntry PrimaryEntry
    {
        get
        {
            return new ConfigEntry(EntryCatalog.au.wz, Module.gl<string>(2182822u), Module.gl<string>(2822111038u));
        }
    }

    public static ConfigEntry SecondaryEntry
    {
        get
        {
            return new ConfigEntry(EntryCatalog.ax.xc, Module.gp<string>(1984276721u), Module.gp<string>(4093052558u));
        }
    }

    public static ConfigEntry TertiaryEntry
    {
        get
        {
            return new ConfigEntry(EntryCatalog.ba.xf, Module.go<string>(347200729u), Module.go<string>(2764537784u));
        }
    }

    public static ConfigEntry QuaternaryEntry
    {
        get
        {
            return new ConfigEntry(EntryCatalog.bc.xh, Module.gn<string>(1773536088u), Module.gp<string>(90930156u));
        }
    }

    public static ConfigEntry QuinaryEntry
    {
        get
        {
            return new ConfigEntry(EntryCatalog.be.xj, Module.gm<string>(1275618502u), Module.gl<string>(4134455509u));
        }
    }

    public static ConfigEntry SenaryEntry
    {
        get
        {
            return new ConfigEntry(EntryCatalog.bf.xk, Module.gp<string>(1735212261u), Module.gl<string>(1216912442u));
        }
    }

    public static ConfigEntry SeptenaryEntry
    {
        get
        {
            return new ConfigEntry(EntryCatalog.bg.xl, Module.gn<string>(592251311u), Module.go<string>(1858315413u));
        }
    }

    /// <summary>
    /// Public and readonly, but any holder of the reference can still change the array's contents.
    /// </summary>
    public readonly byte[] Data;

    private KeyScope scope;

    private string name;
}
