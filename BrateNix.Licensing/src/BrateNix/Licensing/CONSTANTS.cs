/*
 * Collects the licensing code's shared compile-time values: version text, serial lengths, key
 * strings, indicator characters and expiry limits. START_EXP_DATE is static readonly rather than
 * const because C# cannot declare a DateTime constant.
 */
using System;

using BrateNix.Licensing.Mathematics;

namespace BrateNix.Licensing
{
    
    #region CONSTANTS class
    /// <summary>
    /// Holds system constants.
    /// </summary>
    internal class CONSTANTS
    {
        public const string VERSION_MAJOR = "1";
        public const string VERSION_MINOR = "8";
        public const string VERSION_BUILD = "2";
        /// <summary>
        /// Joined at compile time, so VERSION reads "1.8.2"; code using it keeps the old text until
        /// rebuilt.
        /// </summary>
        public const string VERSION       = VERSION_MAJOR + "." + VERSION_MINOR + "." + VERSION_BUILD;
        public const string WEB_SITE      = "http://licensing-tool.example";
        
        public const int    SHORT_SERIAL    = 23;
        public const int    SHORTEST_SERIAL = 21;

        public const string DELIMITER = "1";
        public const string MESSAGE   = "6416083908700390324961279";
        public static readonly DateTime START_EXP_DATE = new DateTime(2000, 01, 01);

        public const string PERSONAL_TRIAL_PUBLIC_KEY    = "WUHRTL87S9SKS6TWHPKCN2S8J6TUP2AZV7MGMGNNHN7J3J2";
        public const string PERSONAL_PRO_PUBLIC_KEY      = "WEAWCYXP9MRTT737B9AAN9XZRKMST7K9Y3FZ4JASALBVJ6Z";

        public const char HAS_INFO_INDICATOR = 'A';
        public const char HAS_EXP_DATE_INDICATOR = 'B';
        public const char HAS_ALL_INDICATORS = 'C';

        /// <summary>
        /// Int16.MaxValue is 32767, so this limit fits a signed 16-bit day count.
        /// </summary>
        public const int MAX_EXP_DAYS = Int16.MaxValue;
        public const int EXP_INFO_LENGTH = 3;

    }
    #endregion

}
