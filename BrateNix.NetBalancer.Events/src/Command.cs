/*
 * Defines the command messages: each Command subclass's type names the action, and its properties
 * carry the arguments. The actions cover sync control, priorities, rules and filters, settings,
 * passwords, activation, power, console and installer operations, and block lists. The base
 * constructor gives every command a UTC creation time. Subclasses with no properties carry nothing
 * beyond that time, so the receiver has only the type to act on.
 */
using System;
using System.Reflection;

namespace Events
{
    [Obfuscation]
    public class Command
    {
        /// <summary>
        /// Stamps CreatedAt with the current UTC time on every construction; because the setter is
        /// public, a deserializer or caller can replace it afterwards.
        /// </summary>
        public Command()
        {
            CreatedAt = DateTime.UtcNow;
        }

        public DateTime CreatedAt { get; set; }
    }

    public class TemporaryFrequencyCommand : Command
    {
        /// <summary>
        /// Duration is unsigned and cannot be negative, while Frequency is a signed int.
        /// </summary>
        public uint Duration { get; set; }
        public int Frequency { get; set; }
    }


    public class UseNextAddressCommand : Command
    {
        public string Address { get; set; }
    }

    public class IconRequestCommand : Command
    {
        public string ExecutablePath { get; set; }
    }

    public class SetRulesCommand : Command
    {
        public RuleInfo[] Rules { get; set; }
    }


    public class SetFiltersCommand : Command
    {
        public FilterInfo[] Filters { get; set; }
    }


    public class StopSyncCommand : Command
    {
        public string Reason { get; set; }
    }


    /// <summary>
    /// StopSyncUntilCommand and StopSyncForCommand both inherit Reason, so a type check for
    /// StopSyncCommand also matches them; a handler that tests the base type first would catch the
    /// derived ones too.
    /// </summary>
    public class StopSyncUntilCommand : StopSyncCommand
    {
        public DateTime Until { get; set; }
    }

    public class StopSyncForCommand : StopSyncCommand
    {
        public uint Period { get; set; }
    }

    public class SyncNowCommand : Command
    {
    }


    public class RestartSyncCommand : Command
    {
    }


    public class DataResolutionCommand : Command
    {
        public uint TimeResolution { get; set; }
    }


    public class ShutdownCommand : Command
    {
    }


    public class RebootCommand : Command
    {
    }


    public class ResetAllPrioritiesCommand : Command
    {
    }


    public class ResetAllSettingsCommand : Command
    {
    }


    public class SetSettingsCommand : Command
    {
        public SettingsInfo Settings { get; set; }
    }


    public class SyncSettingsCommand : Command
    {
        public SyncSettingsInfo Info { get; set; }
    }


    public class ChangeSyncPwdHash : Command
    {
        public string NewHash { get; set; }
    }


    public class PasswordChangeCommand : Command
    {
        public string NewPassword { get; set; }
    }


    /// <summary>
    /// Executable and Parameters are kept apart here, whereas ExecuteAdminCmd carries a single Args
    /// string.
    /// </summary>
    public class ConsoleCommand : Command
    {
        public string Executable { get; set; }
        public string Parameters { get; set; }
    }


    public class ChangePriorityCommand : Command
    {
        public AppPriorityInfo Priority { get; set; }
    }


    public class ChangeDefaultPriorityCommand : Command
    {
        public PriorityInfo DefaultPriority { get; set; }
    }


    public class ResetPrioritiesCommand : Command
    {
        /// <summary>
        /// Nullable, so the command can be sent without naming an adapter; null is distinct from
        /// adapter 0.
        /// </summary>
        public int? AdapterId { get; set; }
    }


    public class ReportTimeoutCommand : Command
    {
        public int NewTimeout { get; set; }
    }


    public class SendCurrentSessionOnlyCommand : Command
    {
        public Guid CurrentSessionId { get; set; }
    }


    public class ReportNowCommand : Command
    {
    }


    public class CancelAllPendingCommands : Command
    {
    }


    public class RemoveActivationCommand : Command
    {
    }


    public class ChangeAppServersAddressesCommand : Command
    {
        public string[] Addresses { get; set; }
    }


    public class AutoUpdateDeskAppCommand : Command
    {
        public bool Forced { get; set; }
    }


    public class ActivationCommand : Command
    {
        public string Name { get; set; }
        public string RegistrationCode { get; set; }
    }


    public class ExecuteAdminCmd : Command
    {
        public string Args { get; set; }
    }


    public class RefreshSessionCommand : Command
    {
    }


    /// <summary>
    /// Shared base for InstallAppCommand and UninstallAppCommand, giving both the AppName they act
    /// on.
    /// </summary>
    public class InstallerCommandBase : Command
    {
        public string AppName { get; set; }
    }


    public class UninstallAppCommand : InstallerCommandBase
    {
        public string UninstallString { get; set; }
    }


    public class InstallAppCommand : InstallerCommandBase
    {
        public string SetUpFileUrl { get; set; }
        public string InstallationArguments { get; set; }
    }


    public class BlockListsCommand : Command
    {
        public BlockListInfo[] Lists { get; set; }
    }
}
