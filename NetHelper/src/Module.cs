/// <summary>
/// Stand-in for the obfuscator's string decoder. The hidden strings are not decoded: each is handed
/// back as written.
/// </summary>
static class Module
{
	public static string DecodeString(string value, int key)
	{
		return value;
	}
}
