namespace BrateNix.NetBalancer.DeskBand
{
    /// <summary>
    /// The band's settings, kept with the service's under Software\BrateNix\NetBalancer.
    /// </summary>
    public static class BandSM
    {
        public static T Get<T>(string name, T defaultValue, bool cached)
        {
            return RegistrySettings.GetValue(name, defaultValue, cached);
        }

        public static void Set<T>(string name, T value)
        {
            RegistrySettings.SetValue(name, value);
        }

        public static void ResetCache()
        {
            RegistrySettings.ClearCache();
        }
    }
}
