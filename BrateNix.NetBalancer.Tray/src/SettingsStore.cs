using System;
using System.Collections.Generic;
using System.Linq;
using Events;

/// <summary>
/// The service's settings as the tray reads and changes them, over IPC.
/// </summary>
static class SettingsStore
{
    private static readonly RuleHotkeys Hotkeys = new RuleHotkeys();

    public static SettingsInfo GetSettings() => IpcClient.Settings;

    public static bool GetBalancingEnabled() => IpcClient.BalancingEnabled;

    public static void SetBalancingEnabled(bool value) => IpcClient.GetController().BalancingEnabled = value;

    public static bool GetBlocking() => IpcClient.Enabled;

    public static void SetBlocking(bool value) => IpcClient.Enabled = value;

    public static RuleHotkeys GetHotkeyManager() => Hotkeys;
}

/// <summary>
/// The hotkeys of the service's rules and filters: (id, hotkey, name); each turns its rule or filter on and off.
/// </summary>
class RuleHotkeys
{
    public IEnumerable<(Guid, string, string)> GetRuleHotkeys() =>
        IpcClient.GetController().TrafficRules.Where(r => !string.IsNullOrEmpty(r.Hotkey)).Select(r => (r.Id, r.Hotkey, r.Name));

    public IEnumerable<(Guid, string, string)> GetFilterHotkeys() =>
        IpcClient.GetController().TrafficFilters.Where(f => !string.IsNullOrEmpty(f.Hotkey)).Select(f => (f.Id, f.Hotkey, f.Name));

    /// <returns>whether the rule is on now; null when there is no such rule</returns>
    public bool? ToggleRuleFutureState(Guid id)
    {
        var rules = IpcClient.GetController().TrafficRules;
        var rule = rules.FirstOrDefault(r => r.Id == id);
        if (rule == null) return null;
        rule.Enabled = !rule.Enabled;
        IpcClient.GetController().TrafficRules = rules;
        return rule.Enabled;
    }

    public bool? ToggleFilterState(Guid id)
    {
        var filters = IpcClient.GetController().TrafficFilters;
        var filter = filters.FirstOrDefault(f => f.Id == id);
        if (filter == null) return null;
        filter.Enabled = !filter.Enabled;
        IpcClient.GetController().TrafficFilters = filters;
        return filter.Enabled;
    }

    /// <summary>
    /// Drops the hotkey of a rule, or of a filter, whose hotkey can't be registered.
    /// </summary>
    public void UnregisterRule(Guid id)
    {
        var rules = IpcClient.GetController().TrafficRules;
        foreach (var rule in rules.Where(r => r.Id == id)) rule.Hotkey = null;
        IpcClient.GetController().TrafficRules = rules;
    }

    public void UnregisterFilter(Guid id)
    {
        var filters = IpcClient.GetController().TrafficFilters;
        foreach (var filter in filters.Where(f => f.Id == id)) filter.Hotkey = null;
        IpcClient.GetController().TrafficFilters = filters;
    }
}
