// Stand-in for the Windows desktop's global hotkeys (RegisterHotKey, UnregisterHotKey and the WM_HOTKEY
// message that runs a hotkey's action). It records what is registered; Press runs a registered hotkey
// as the desktop would when its keys are pressed.
using System;
using System.Collections.Generic;

static class HotkeyNative
{
    private static readonly Dictionary<string, Action> Registered = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
    private static int lastId;

    /// <returns>the hotkey's id, or 0 when it is taken already</returns>
    public static int RegisterHotkey(string hotkey, Action action)
    {
        lock (Registered)
        {
            if (Registered.ContainsKey(hotkey)) return 0;
            Registered[hotkey] = action;
            return ++lastId;
        }
    }

    public static void UnregisterHotkey(string hotkey)
    {
        lock (Registered)
        {
            Registered.Remove(hotkey);
        }
    }

    public static bool Press(string hotkey)
    {
        Action action;
        lock (Registered)
        {
            Registered.TryGetValue(hotkey, out action);
        }
        action?.Invoke();
        return action != null;
    }
}
