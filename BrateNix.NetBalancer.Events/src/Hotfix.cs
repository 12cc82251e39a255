namespace Events
{
    /// <summary>
    /// An installed hotfix, as listed in InstalledAppsEvent.Hotfixes
    /// </summary>
    public class Hotfix
    {
    }
}
