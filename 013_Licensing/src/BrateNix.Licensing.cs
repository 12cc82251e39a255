internal class AsnWriter : EncodingWriterBase {
    public AsnWriter(System.IO.Stream A_0) : base(A_0) {
    }
    internal void WriteTaggedBytes(int A_0, byte[] A_1) {
        WriteByte((byte)A_0);
        WriteLength(A_1.Length);
        Write(A_1, 0, A_1.Length);
    }
    private void WriteLength(int A_0) {
		if (A_0 <= 127) {
            WriteByte((byte)A_0);
        } else {
            int byteCount = 1;
            uint remaining = (uint)A_0;
            while ((remaining >> 8) != 0U) {
                ++byteCount;
                remaining >>= 8;
            }
            WriteByte((byte)(byteCount | 128));
            for (int shift = (byteCount - 1) * 8; shift >= 0; shift -= 8)
                WriteByte((byte)(A_0 >> shift));
        }
    }
    protected void WriteNull() {
        WriteByte((byte)5);
        WriteByte((byte)0);
    }
    public virtual void WriteNode(Node A_0) {
        if (A_0 == null) {
            this.WriteNull();
        } else {
            A_0.c().a(this);
        }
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

internal class ScopedContext : ContextBase {
    private readonly Host owner;
    public ScopedContext(Host A_0, ContextSource A_1) : base(A_1, A_0.c().q()) {
        this.owner = A_0;
    }
	[System.Runtime.CompilerServices.SpecialName]
	public Host GetOwner() {
		return owner;
	}
}
