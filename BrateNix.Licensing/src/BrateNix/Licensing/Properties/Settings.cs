namespace BrateNix.Licensing.Properties
{
    /// <summary>
    /// The serial format and the keys that check developer serials.
    /// </summary>
    internal sealed class Settings
    {
        public static readonly Settings Default = new Settings();

        /// <summary>Added to every ID before it is signed.</summary>
        public string SerialID { get { return CONSTANTS.MESSAGE; } }

        public string IDStart { get { return CONSTANTS.DELIMITER; } }

        public string IDEnd { get { return CONSTANTS.DELIMITER; } }

        /// <summary>
        /// Signatures of CurveCrypto never have 21 or 23 characters, so nothing is padded.
        /// </summary>
        public string Padding21 { get { return string.Empty; } }

        public string Padding23 { get { return string.Empty; } }

        public string DeveloperPublicKey { get { return CONSTANTS.PERSONAL_PRO_PUBLIC_KEY; } }

        public string TrialPublicKey { get { return CONSTANTS.PERSONAL_TRIAL_PUBLIC_KEY; } }

        /// <summary>No key for machine-bound developer serials ships with this build.</summary>
        public string MachinePublicKey { get { return string.Empty; } }

        public string TrialSeed { get { return CONSTANTS.MESSAGE; } }

        /// <summary>No developer serial is revoked.</summary>
        public string RevokedID1 { get { return null; } }

        public string RevokedID2 { get { return null; } }

        public string RevokedID3 { get { return null; } }
    }
}
