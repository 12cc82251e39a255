using System;
using System.Globalization;

internal partial class LicenseStore : RegistryStore
{
    // Fields
    private int runCount;
    private DateTime installDate;
    private bool activated;
    private bool expired;
    private bool locked;
    private bool showReminder;
    private DateTime lastCheck;
    private DateTime expiryDate;
    private LicenseEdition state;
    private int graceDays;

    // Methods
    public int RunCount
    {
        get
        {
            return this.runCount;
        }
        set
        {
            this.runCount = value;
        }
    }

    public DateTime InstallDate
    {
        get
        {
            return this.installDate;
        }
        set
        {
            this.installDate = value;
        }
    }

    public bool Activated
    {
        get
        {
            return this.activated;
        }
        set
        {
            this.activated = value;
        }
    }

    public bool Expired
    {
        get
        {
            return this.expired;
        }
        set
        {
            this.expired = value;
        }
    }

    public bool Locked
    {
        get
        {
            return this.locked;
        }
        set
        {
            this.locked = value;
        }
    }

    public bool ShowReminder
    {
        get
        {
            return this.showReminder;
        }
        set
        {
            this.showReminder = value;
        }
    }

    public DateTime LastCheck
    {
        get
        {
            return this.lastCheck;
        }
        set
        {
            this.lastCheck = value;
        }
    }

    public DateTime ExpiryDate
    {
        get
        {
            return this.expiryDate;
        }
        set
        {
            this.expiryDate = value;
        }
    }

    public LicenseEdition State
    {
        get
        {
            return this.state;
        }
        set
        {
            this.state = value;
        }
    }

    public int GraceDays
    {
        get
        {
            return this.graceDays;
        }
        set
        {
            this.graceDays = value;
        }
    }

    public void UpdateState()
    {
        TimeSpan span = this.InstallDate - this.ExpiryDate;
        bool invalid = (span.Days > this.GraceDays)
            || (this.InstallDate <= this.ExpiryDate)
            || (this.LastCheck.AddSeconds((double) (-GetTimeout())) > RegistryStore.GetCurrentTime())
            || (this.LastCheck.AddSeconds((double) (-GetTimeout())) > this.InstallDate)
            || this.Expired;
        if (!invalid)
        {
            if ((this.InstallDate < RegistryStore.GetCurrentTime()) || this.Activated)
            {
                this.Activated = true;
                this.Locked = true;
                this.ShowReminder = false;
                this.RunCount = 0;
                this.State = LicenseEdition.c;
            }
            else
            {
                this.Expired = false;
                this.Activated = false;
                this.Locked = true;
                this.ShowReminder = true;
                TimeSpan remaining = this.InstallDate - RegistryStore.GetCurrentTime().AddSeconds(5).AddSeconds((double) GetTimeout());
                this.RunCount = remaining.Days + 1;
                this.State = LicenseEdition.b;
            }
        }
        if (invalid || (this.RunCount > this.GraceDays))
        {
            this.Expired = true;
            this.Activated = true;
            this.Locked = true;
            this.ShowReminder = false;
            this.RunCount = 0;
            this.State = LicenseEdition.d;
        }
    }

    public void LoadSettings()
    {
        int v = 0x13;
        this.SetRootKey(CreateWritableKey());
        this.ExpiryDate = this.ReadDate(Module.a("\xfef8", v), RegistryStore.GetCurrentTime());
        this.InstallDate = this.ReadDate(Module.a("\xff0f", v), this.ExpiryDate.AddDays((double) this.GraceDays));
        this.LastCheck = this.ReadDate(Module.a("\xff26", v), this.ExpiryDate);
        this.Activated = Convert.ToBoolean(this.ReadText(Module.a("\xff3d", v), false.ToString(CultureInfo.InvariantCulture)));
        this.Expired = Convert.ToBoolean(this.ReadText(Module.a("\xff54", v), false.ToString(CultureInfo.InvariantCulture)));
    }

    public void SaveSettings()
    {
        int j = 0xd;
        if (this.GetRootKey() == null)
        {
            this.SetRootKey(CreateWritableKey());
        }
        this.GetRootKey().SetValue(Module.a("\xff99", j), ValueDecoder.a(this.ExpiryDate));
        this.GetRootKey().SetValue(Module.a("\xffb0", j), ValueDecoder.a(this.InstallDate));
        this.GetRootKey().SetValue(Module.a("\xffc7", j), ValueDecoder.a(RegistryStore.GetCurrentTime()));
        this.GetRootKey().SetValue(Module.a("\xffde", j), ValueDecoder.a(this.Activated.ToString(CultureInfo.InvariantCulture)));
        this.GetRootKey().SetValue(Module.a("\xff82", j), ValueDecoder.a(this.Expired.ToString(CultureInfo.InvariantCulture)));
        this.GetRootKey().CreateSubKey(Module.a("\xff6b", j));
        this.GetRootKey().CreateSubKey(Module.a("\xfff5", j));
        this.GetRootKey().Flush();
    }

    public static string FormatKey(Guid id)
    {
        int v = 15;
        string text = id.ToString().Replace(Module.a("\xff5", v), "").ToUpper();
        string result = string.Empty;
        for (int i = 0; i < 16; i++)
        {
            if (text[i] > '9')
            {
                result += text[(text[i] - 'A') + 10];
            }
            else
            {
                result += text[text[i] - '0'];
            }
        }
        for (int i = 16; i < 32; i++)
        {
            if (text[i] > '9')
            {
                result += text[(text[i] - 'A') + 26];
            }
            else
            {
                result += text[(text[i] - '0') + 16];
            }
        }
        return string.Format(Module.a("\xff3", v), new Guid(result)).ToUpper();
    }
}


internal class RegistryStore {
    protected bool ClassesRootWritable;
    private long timeout;
    private Microsoft.Win32.RegistryKey rootKey;
    private string keyPath;
	[System.Runtime.CompilerServices.SpecialName]
	public long GetTimeout() {
		return timeout;
	}
	[System.Runtime.CompilerServices.SpecialName]
	public void SetTimeout(long A_0) {
		timeout = A_0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	public Microsoft.Win32.RegistryKey GetRootKey() {
		return rootKey;
	}
	[System.Runtime.CompilerServices.SpecialName]
	public void SetRootKey(Microsoft.Win32.RegistryKey A_0) {
		rootKey = A_0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	public string GetKeyPath() {
		return keyPath;
	}
	[System.Runtime.CompilerServices.SpecialName]
	public void SetKeyPath(string A_0) {
		keyPath = A_0;
	}
	protected RegistryStore() {
        if (PlatformCheck.IsTypeAvailable())
            throw new System.PlatformNotSupportedException(Module.a("°µîäàú°¸ôò°øðåàúôðïõúæüéôò÷øèéïåééóé³¸ôòõôé÷÷øéîåäáøëìøøèì°÷÷÷åðìä°øëãóìøôáææèïîãåøìæûöô", 14));
        this.SetTimeout(3601L);
    }
    public void DeleteKeys() {
        if (this.GetRootKey() == null)
            this.SetRootKey(this.CreateWritableKey());
        if (this.GetRootKey().SubKeyCount > 0)
            this.GetRootKey().DeleteSubKey(Module.a("ëöÝÚæáÝ×Ý×èÛÝèâÛïÔÚÙèææÛÚÜ×Õ¿ÙÚöÖÞæÚé", 4));
        if (this.GetRootKey().SubKeyCount > 0)
            this.GetRootKey().DeleteSubKey(Module.a("ëöÝÚæáÝ×Ý×èÛÝèâÛïÔÚÙèææÛÚÜ×Õ¿ÙÚöÖÞæÚé", 4));
        if (this.ClassesRootWritable)
            Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(Module.a("ëöÝÚæáÝ×Ý×èÛÝèâÛïÔÚÙèææÛÚÜ×Õ¿ÙÚöÖÞæÚé", 4), true).DeleteSubKey(this.GetKeyPath());
        else
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Module.a("ëöÝÚæáÝ×Ý×èÛÝèâÛïÔÚÙèææÛÚÜ×Õ¿ÙÚöÖÞæÚé", 4), true).DeleteSubKey(this.GetKeyPath());
    }
    public static System.DateTime GetCurrentTime() {
        return System.DateTime.Now;
    }
    protected Microsoft.Win32.RegistryKey CreateWritableKey() {
        Microsoft.Win32.RegistryKey registryKey;
        try {
            Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(this.GetKeyPath());
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKey(this.GetKeyPath(), false);
            this.ClassesRootWritable = true;
            registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(Module.a("ëöÝÚæáÝ×Ý×èÛÝèâÛïÔÚÙèææÛÚÜ×Õ¿ÙÚöÖÞæÚé", 4), true).CreateSubKey(this.GetKeyPath());
        } catch {
            try {
                this.ClassesRootWritable = false;
                Microsoft.Win32.RegistryKey parentKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Module.a("ëöÝÚæáÝ×Ý×èÛÝèâÛïÔÚÙèææÛÚÜ×Õ¿ÙÚöÖÞæÚé", 4), true) ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Module.a("ëöÝÚæáÝ×Ý×èÛÝèâÛïÔÚÙèææÛÚÜ×Õ¿ÙÚöÖÞæÚé", 4));
                registryKey = parentKey.CreateSubKey(this.GetKeyPath());
            } catch (System.Exception ex) {
                throw new System.Security.SecurityException(string.Format(Module.a("æ¤¢¢ó¼§¨¶ç¸÷¶ô³¸õ·èîóéô³÷¯úô÷øéìéèçôìøéìôïèô¢¦³õèîóéô³÷¯úô÷èéìéèçôìøéìôèîóéô§¯ôî¼£ó®çó¦ú±èò¼£ó®çôøôùúø¦îï", 4), Module.a("´¡³´ñº¥¦·æ¹ðµõ²¹ö´çÿ³¨éëìöíÝØÔÚÙèæÞæÚÝÔÝßÛÛØØ±¸´¹®¤±¸´¹ÿç¯÷ø®çô£¡¶å¯¬ô¤ìæ×ÕÙÚÛØÖØÚÚÔíéÿðó", 4), ex.Message));
            }
        }
        return registryKey;
    }
    protected System.DateTime ReadDate(string A_0, System.DateTime A_1) {
        try {
            var key = this.GetRootKey().GetValue(A_0);
            return key == null ? A_1 : ValueDecoder.a((byte[])key);
        } catch {
            return A_1;
        }
    }
    protected string ReadText(string A_0, string A_1) {
        try {
            var key = this.GetRootKey().GetValue(A_0);
            return key == null ? A_1 : ValueDecoder.b((byte[])key);
        } catch {
            return A_1;
        }
    }
}

internal static class PlatformCheck {
	[System.Runtime.CompilerServices.SpecialName]
	public static bool IsTypeAvailable() {
		return System.Type.GetType(Module.a("ï¦âÛæöâÜÞÝ°ñÖÚÛç÷ìèòëö÷ñÜóñóñôìÜÚøÓôðëëÜïëëôò", 7), false) != null;
	}
}

