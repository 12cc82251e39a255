/*
 * An Event that carries one username and two password hashes for validation. The constructor takes
 * all three and stores them as given, and there is no parameterless constructor.
 */
namespace Events
{
    public class ValidateUserEvent : Event
    {
        public ValidateUserEvent(string username, string passwordHash, string passwordHash2)
        {
            ValidationUsername = username;
            ValidationPasswordHash = passwordHash;
            ValidationPasswordHash2 = passwordHash2;
        }

        public string ValidationUsername { get; set; }
        public string ValidationPasswordHash { get; set; }
        public string ValidationPasswordHash2 { get; set; }
    }
}
