using System;
using System.Runtime.InteropServices;

namespace BrateNix.NetBalancer.DeskBand.Utils
{
    /// <summary>
    /// The Windows calls of the band. Where the platform lacks them (Mono), a call does nothing and
    /// answers as a failed call would.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
        private static extern int DwmIsCompositionEnabledNative(ref int enabled);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessageNative(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static int DwmIsCompositionEnabled(ref int enabled)
        {
            try
            {
                return DwmIsCompositionEnabledNative(ref enabled);
            }
            catch (TypeLoadException)
            {
                // DllNotFoundException and EntryPointNotFoundException both derive from
                // TypeLoadException; -1 is a failing HRESULT and enabled is left unchanged.
                return -1;
            }
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                return SendMessageNative(hWnd, msg, wParam, lParam);
            }
            catch (TypeLoadException)
            {
                // Callers cannot tell this zero from a handler that really returned zero.
                return IntPtr.Zero;
            }
        }
    }

    internal static class Win32
    {
        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDCNative(IntPtr hWnd, IntPtr hDC);

        public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
        {
            try
            {
                return ReleaseDCNative(hWnd, hDC);
            }
            catch (TypeLoadException)
            {
                // Zero is what ReleaseDC itself returns when the DC was not released.
                return 0;
            }
        }
    }

    public delegate void BandAction();
}
