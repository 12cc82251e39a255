/*
 * Three roles, with Broadcast at zero as the default.
 */
namespace Events
{
    public enum GroupRoleInfo
    {
        Broadcast = 0,
        Server,
        Client,
    }
}
