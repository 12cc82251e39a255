using System;

namespace BrateNix.Licensing
{
    internal static class SerialDates
    {
        /// <summary>
        /// Expiration dates are stored as days after this date.
        /// </summary>
        public static DateTime BaseDate
        {
            get { return CONSTANTS.START_EXP_DATE; }
        }
    }

    internal static class Library
    {
        public const string Version = CONSTANTS.VERSION;
    }

    internal static class ErrorStrings
    {
        public const string SerialSmallerThanMinDateResult = "The expiration date must not be before ";
        public const string SerialGreaterThanMaxDateResult = "The expiration date must not be after ";
        public const string PrivateKeyNotSet = "The private key is not set.";
    }
}
