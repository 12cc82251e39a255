namespace BrateNix.NetBalancer.DockPanels.Docking {
    /// <summary>
    ///   Looks up localized strings from the Strings resources.
    /// </summary>
    internal static class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        private static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    string baseName = typeof(Strings).FullName;
                    resourceMan = new global::System.Resources.ResourceManager(baseName, typeof(StringResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Returns the string stored under the specified resource key.
        /// </summary>
        public static string GetString(string resourceKey) {
            return ResourceManager.GetString(resourceKey);
        }
    }
}
