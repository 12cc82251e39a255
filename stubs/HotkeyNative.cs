// Stand-in for the Windows desktop's global hotkeys (RegisterHotKey, UnregisterHotKey and the WM_HOTKEY
// message that runs a hotkey's action), on this host's desktop, X11: a hotkey ("Ctrl+Alt+B") is grabbed on
// the display's root window, and a press of its keys runs its action on the thread that registered it, as
// WM_HOTKEY would. One thread of its own owns the connection that grabs and reads; the keys are looked
// up on another. Press runs a registered hotkey as a press of its keys would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

static class HotkeyNative
{
    private class Hotkey
    {
        public int Keycode;
        public uint Modifiers;
        public Action Action;
        public SynchronizationContext Context;

        public void Run()
        {
            if (Context == null) Action();
            else Context.Post(_ => Action(), null);
        }
    }

    private const uint ShiftMask = 1, LockMask = 2, ControlMask = 4, Mod1Mask = 8, Mod2Mask = 16, Mod4Mask = 64;
    private const int KeyPress = 2, GrabModeAsync = 1;
    // Caps Lock and Num Lock change no hotkey
    private static readonly uint[] Locks = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

    private static readonly Dictionary<string, Hotkey> Registered = new Dictionary<string, Hotkey>(StringComparer.OrdinalIgnoreCase);
    private static readonly ConcurrentQueue<Action> Requests = new ConcurrentQueue<Action>();
    private static IntPtr display, lookups;
    private static int lastId;

    /// <returns>the hotkey's id, or 0 when it is taken already or its keys are unknown here</returns>
    public static int RegisterHotkey(string hotkey, Action action)
    {
        Hotkey key;
        int id;
        lock (Registered)
        {
            if (Registered.ContainsKey(hotkey) || !Open()) return 0;
            key = new Hotkey { Action = action, Context = SynchronizationContext.Current };
            foreach (var part in hotkey.Split('+'))
            {
                switch (part.Trim().ToLowerInvariant())
                {
                    case "ctrl": case "control": key.Modifiers |= ControlMask; break;
                    case "alt": key.Modifiers |= Mod1Mask; break;
                    case "shift": key.Modifiers |= ShiftMask; break;
                    case "win": key.Modifiers |= Mod4Mask; break;
                    default:
                        var keysym = XStringToKeysym(part.Trim());
                        if (keysym == IntPtr.Zero) keysym = XStringToKeysym(part.Trim().ToLowerInvariant());
                        key.Keycode = XKeysymToKeycode(lookups, keysym);
                        break;
                }
            }
            if (key.Keycode == 0) return 0;
            Registered[hotkey] = key;
            id = ++lastId;
        }
        Request(() =>
        {
            foreach (var locks in Locks)
                XGrabKey(display, key.Keycode, key.Modifiers | locks, XDefaultRootWindow(display), false, GrabModeAsync, GrabModeAsync);
        });
        return id;
    }

    public static void UnregisterHotkey(string hotkey)
    {
        Hotkey key;
        lock (Registered)
        {
            if (!Registered.TryGetValue(hotkey, out key)) return;
            Registered.Remove(hotkey);
        }
        Request(() =>
        {
            foreach (var locks in Locks)
                XUngrabKey(display, key.Keycode, key.Modifiers | locks, XDefaultRootWindow(display));
        });
    }

    /// <summary>
    /// Has the listening thread, which owns the grabbing connection, do a request, and waits until the display
    /// has done it: a hotkey is in force when RegisterHotKey returns, and free when UnregisterHotKey does.
    /// </summary>
    private static void Request(Action request)
    {
        using (var done = new ManualResetEventSlim())
        {
            Requests.Enqueue(() =>
            {
                request();
                XSync(display, false);
                done.Set();
            });
            done.Wait();
        }
    }

    public static bool Press(string hotkey)
    {
        Hotkey key;
        lock (Registered)
        {
            Registered.TryGetValue(hotkey, out key);
        }
        key?.Action();
        return key != null;
    }

    /// <summary>The connections to the display (named by DISPLAY) and the thread that reads its key presses</summary>
    private static bool Open()
    {
        if (display != IntPtr.Zero) return true;
        lookups = XOpenDisplay(null);
        display = XOpenDisplay(null);
        if (display == IntPtr.Zero) return false;
        new Thread(Listen) { IsBackground = true, Name = "Hotkeys" }.Start();
        return true;
    }

    private static void Listen()
    {
        // an XEvent is 24 longs; a key event's state and keycode follow 8 longs and 4 ints
        var ev = Marshal.AllocHGlobal(24 * 8);
        var stateOffset = 8 * IntPtr.Size + 16;
        while (true)
        {
            Action request;
            while (Requests.TryDequeue(out request)) request();
            while (XPending(display) > 0)
            {
                XNextEvent(display, ev);
                if (Marshal.ReadInt32(ev) != KeyPress) continue;
                var state = (uint)Marshal.ReadInt32(ev, stateOffset) & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
                var keycode = Marshal.ReadInt32(ev, stateOffset + 4);
                Hotkey pressed = null;
                lock (Registered)
                {
                    foreach (var key in Registered.Values)
                        if (key.Keycode == keycode && key.Modifiers == state) pressed = key;
                }
                pressed?.Run();
            }
            Thread.Sleep(20);
        }
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(string name);

    [DllImport("libX11.so.6")]
    private static extern int XSync(IntPtr display, bool discard);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XStringToKeysym(string name);

    [DllImport("libX11.so.6")]
    private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

    [DllImport("libX11.so.6")]
    private static extern int XGrabKey(IntPtr display, int keycode, uint modifiers, IntPtr window, bool ownerEvents, int pointerMode, int keyboardMode);

    [DllImport("libX11.so.6")]
    private static extern int XUngrabKey(IntPtr display, int keycode, uint modifiers, IntPtr window);

    [DllImport("libX11.so.6")]
    private static extern int XPending(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern int XNextEvent(IntPtr display, IntPtr ev);
}
