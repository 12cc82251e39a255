using System;
using BrateNix.NetBalancer.Core.Utils;

namespace Events
{
    /// <summary>
    /// Used only to unify installer event classes
    /// </summary>
    public class InstallerEvent : Event
    {
    }


    /// <summary>
    /// Information on installed programs from Add remove programs dialog spawned by client
    /// </summary>
    public class InstalledAppsEvent : InstallerEvent
    {
        /// <summary>
        /// Installed applications
        /// </summary>
        public UninstallKey[] Apps { get; set; }

        /// <summary>
        /// Installed hotfixes
        /// </summary>
        public Hotfix[] Hotfixes { get; set; }
    }


    /// <summary>
    /// Occurs when uninstall operation finish with erros
    /// </summary>
    public class UninstallErrorEvent : InstallerEvent
    {
        public string AppName { get; set; }

        public string UninstallCmd { get; set; }

        /// <summary>
        /// Holds the whole exception object, so whatever transports this event must handle its
        /// runtime type and any inner exceptions.
        /// </summary>
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Occurs when uninstall operation is success
    /// </summary>
    public class UninstallSuccessEvent : InstallerEvent
    {
        public string AppName { get; set; }
    }

    /// <summary>
    /// Occurs when install operation is success
    /// </summary>
    public class InstallSuccessEvent : InstallerEvent
    {
        public string AppName { get; set; }
    }


    /// <summary>
    /// Occurs when install operation finish with erros
    /// </summary>
    public class InstallErrorEvent : InstallerEvent
    {
        public string AppName { get; set; }

        public string InstallCmd { get; set; }

        /// <summary>
        /// Same shape as UninstallErrorEvent: the raw exception travels with the app name and the
        /// command that was run.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
