/*
 * Models uninstall entries as plain data: each UninstallKey has a name, icon hash and path, lists
 * of named strings, string arrays and numbers, and one AdditionalKey. AdditionalKey holds the same
 * kinds of named values and nests further AdditionalKeys through SubKeys, forming a tree.
 */
using System.Diagnostics;

namespace Events
{
    [DebuggerDisplay("{Name}")]
    public class UninstallKey
    {
        public string IconHash { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// RootHidden makes the debugger show the array's elements directly under the key instead
        /// of under a collapsed array node.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.RootHidden)]
        public NameString[] Strings { get; set; }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.RootHidden)]
        public NameStringArray[] StringArrays { get; set; }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.RootHidden)]
        public NameNumber[] Numbers { get; set; }

        public string IconPath { get; set; }

        public AdditionalKey AdditionalKey { get; set; }

        /// <summary>
        /// Creates an AdditionalKey so it is never null on a new instance; that constructor fills
        /// it with empty arrays, while this class's own Strings, StringArrays and Numbers stay
        /// null.
        /// </summary>
        public UninstallKey()
        {
            AdditionalKey = new AdditionalKey();   
        }
    }

    #region AdditionalKeyInfo

    [DebuggerDisplay("{Name}")]
    public class AdditionalKey
    {
        public string Name { get; set; }


        public AdditionalKey[] SubKeys { get; set; }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.RootHidden)]
        public NameString[] Strings { get; set; }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.RootHidden)]
        public NameStringArray[] StringArrays { get; set; }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.RootHidden)]
        public NameNumber[] Numbers { get; set; }

        public AdditionalKey()
        {
            Strings = new NameString[] {};
            StringArrays = new NameStringArray[] {};
            Numbers = new NameNumber[] {};
            SubKeys = new AdditionalKey[] {};
        }
    }


    [DebuggerDisplay("{Name} = {Value}")]
    public class NameString
    {
        public string Name
        {
            get; set;
        }


        public string Value
        {
            get; set;
        }
    }
    #endregion
}
