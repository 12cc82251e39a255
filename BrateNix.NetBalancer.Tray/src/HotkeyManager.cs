/*
 * Keeps the operating system's global hotkeys in step with the settings: two fixed toggles for
 * balancing and traffic blocking, plus one hotkey per rule and per filter. Each call to
 * CheckForNewHotkeys compares what it last registered, kept in static fields, with what the
 * settings now report. It then unregisters what vanished and registers what is new. A hotkey press
 * flips the matching state in SettingsStore and reports it through the TrayNotifier, but no
 * tooltips appear until the first call has finished.
 */
using Events;
using System;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// HotkeyManager class
/// </summary>
static class HotkeyManager
{
    /// <summary>
    /// Key strings last registered for the two fixed toggles; null at first, so any non-empty
    /// setting counts as a change on the first call.
    /// </summary>
    private static string currentToggleBalancingHotkey;
    private static string currentToggleBlockingHotkey;

    public static void CheckForNewHotkeys(TrayNotifier notifier)
    {
        RegisterAndUpdateHotkey(ref currentToggleBalancingHotkey, SettingsStore.GetSettings().BalancingToggleHotkey, "Balancing", "Balancing was enabled", "Balancing was disabled", () => SettingsStore.GetBalancingEnabled(), (value) => SettingsStore.SetBalancingEnabled(value), notifier);

        RegisterAndUpdateHotkey(ref currentToggleBlockingHotkey, SettingsStore.GetSettings().BlockTrafficHotkey, "Blocking", "All traffic blocked", "All traffic unblocked", () => SettingsStore.GetBlocking(), (value) => SettingsStore.SetBlocking(value), notifier);

        try
        {
            var rules = SettingsStore.GetHotkeyManager().GetRuleHotkeys();

            // Rules and filters are merged into one array of (id, key string, future, name)
            // tuples, where future is true for rules and selects ToggleRuleFutureState instead of
            // ToggleFilterState below.
            var newHotkeys = rules.Select((z) => (z.Item1, z.Item2, future: true, z.Item3))
                                  .Concat(SettingsStore.GetHotkeyManager().GetFilterHotkeys().Select((z) => (z.Item1, z.Item2, future: false, z.Item3)))
                                  .ToArray();


            // Entries match only when both id and key string are equal. A rule whose key changes
            // from X to Y therefore appears as one removal and one addition: X is unregistered and
            // Y is registered.
            var toRemove = currentHotkeys.Where((z) => !newHotkeys.Any((w) => z.Item1 == w.Item1 && z.Item2 == w.Item2));
            var toAdd = newHotkeys.Where((z) => !currentHotkeys.Any((w) => z.Item1 == w.Item1 && z.Item2 == w.Item2));

            // Removals run before additions, so a key string moving from one entry to another is
            // unregistered before it is registered again.
            foreach (var removeHotkey in toRemove)
            {
                HotkeyNative.UnregisterHotkey(removeHotkey.Item2);
            }

            foreach (var newHotkey in toAdd)
            {
                var hotkeyId = newHotkey.Item1;
                var hotkeyString = newHotkey.Item2;
                var hotkeyFuture = newHotkey.future;
                var hotkeyName = newHotkey.Item4;
                var dr = -1;
                if (hotkeyFuture)
                {
                    dr = HotkeyNative.RegisterHotkey(hotkeyString, () =>
                    {
                        var newValue = SettingsStore.GetHotkeyManager().ToggleRuleFutureState(hotkeyId);
                        if (newValue.HasValue)
                        {
                            var v = newValue.Value ? "enabled" : "disabled";
                            showToolTip(notifier, "Rule " + v, "Rule '" + hotkeyName + "' " + v + " by global hotkey");
                        }
                    });
                }
                else
                {
                    dr = HotkeyNative.RegisterHotkey(hotkeyString, () =>
                    {
                        var newValue = SettingsStore.GetHotkeyManager().ToggleFilterState(hotkeyId);
                        if (newValue.HasValue)
                        {
                            var v = newValue.Value ? "enabled" : "disabled";
                            showToolTip(notifier, "Filter " + v, "Filter '" + hotkeyName + "' " + v + " by global hotkey");
                        }
                    });
                }

                // A result of 0 means registration failed; the rule or filter is then unregistered
                // in the settings' hotkey manager and an error tooltip is shown.
                if (dr == 0)
                {
                    if (hotkeyFuture)
                    {
                        SettingsStore.GetHotkeyManager().UnregisterRule(hotkeyId);
                    }
                    else
                    {
                        SettingsStore.GetHotkeyManager().UnregisterFilter(hotkeyId);
                    }

                    showToolTip(notifier, "Cannot register hotkey", "Cannot register global hotkey, it seems to be in use somewhere else.", ToolTipIcon.Error);
                }
            }

            // This list becomes the baseline for the next comparison; an exception above skips
            // this line and keeps the old baseline.
            currentHotkeys = newHotkeys;

        }
        catch (Exception ex)
        {
            ex.LogError();
        }

        // From here on, showToolTip lets tooltips through, so the first call registers everything
        // silently.
        firstHotkeyLoad = false;
    }

    /// <summary>
    /// Re-registers one fixed toggle when its setting differs from currentVariable, a ref to one of
    /// the fields above; an empty or whitespace setting only unregisters the old key. Errors are
    /// logged, not thrown.
    /// </summary>
    private static void RegisterAndUpdateHotkey(ref string currentVariable, string newHotkey, string hotkeyName, string enableMsg, string disableMsg, Func<bool> getState, Action<bool> setState, TrayNotifier notifier)
    {
        try
        {
            if (currentVariable != newHotkey)
            {
                if (!string.IsNullOrWhiteSpace(currentVariable))
                {
                    showToolTip(notifier, "Hotkey unregistered", "Global hotkey " + currentVariable + " for " + hotkeyName.ToLowerInvariant() + " unregistered");
                    HotkeyNative.UnregisterHotkey(currentVariable);
                }

                currentVariable = newHotkey;
                // The lambda below cannot capture a ref parameter, so it captures this local copy
                // of the key string.
                var hotkey = currentVariable;

                if (!string.IsNullOrWhiteSpace(hotkey))
                {
                    var dr = HotkeyNative.RegisterHotkey(hotkey, () =>
                    {
                        // Each press reads the current state and writes its inverse, so the toggle
                        // also follows changes made elsewhere.
                        var oldValue = getState();
                        var newVal = !oldValue;
                        setState(newVal);
                        if (newVal)
                        {
                            showToolTip(notifier, hotkeyName + " enabled", enableMsg + " with " + hotkey);
                        }
                        else
                        {
                            showToolTip(notifier, hotkeyName + " disabled", disableMsg + " with " + hotkey);
                        }
                    });

                    if (dr != 0)
                    {
                        showToolTip(notifier, "Hotkey registered", "Global hotkey " + hotkey + " for " + hotkeyName.ToLowerInvariant() + " registered");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ex.LogError();
        }
    }

    /// <summary>
    /// Tuples from the last successful pass; this starts empty, so the first pass registers every
    /// rule and filter hotkey.
    /// </summary>
    private static (Guid, string, bool, string)[] currentHotkeys = new (Guid, string, bool, string)[] { };

    private static bool firstHotkeyLoad = true;

    /// <summary>
    /// All tooltips in this class pass through here and are dropped while firstHotkeyLoad is true.
    /// </summary>
    private static void showToolTip(TrayNotifier notifier, string caption, string message, ToolTipIcon icon = ToolTipIcon.Info)
    {
        if (!firstHotkeyLoad)
        {
            notifier.ShowToolTip(caption, message, icon);
        }
    }
}
