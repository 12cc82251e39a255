/*
 * Shows, hides and queries a desk band through a COM object created from a fixed CLSID and cast to
 * ITrayDeskband, and checks whether the band's CLSID is registered. Each COM method creates a
 * fresh instance and calls DeskBandRegistrationChanged before the request and again after it on
 * success. Each releases the instance in a finally block. Errors are shown in a message box rather
 * than rethrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BrateNix.NetBalancer.DeskBand
{
    [Obfuscation(Exclude = true)]
    public static class TrayDeskband
    {
        /// <summary>
        /// Every ITrayDeskband call takes this CLSID by ref, and BandObjectIsRegistered looks up
        /// the same GUID as a registry key name, so the two must stay equal.
        /// </summary>
        private static Guid deskId = new Guid("776C70C9-8C1B-4B50-AF4A-D2D21D712380");

        public static void ShowBandObject()
        {
            ITrayDeskband trayDeskband = null;
            Type tType = Type.GetTypeFromCLSID(new Guid("E6442437-6C68-4f52-94DD-2CFED267EFB9"));
            try
            {
                // If creation or the cast throws, control goes to the catch with trayDeskband
                // still null.
                trayDeskband = (ITrayDeskband)Activator.CreateInstance(tType);
                trayDeskband.DeskBandRegistrationChanged();
                int hResult = trayDeskband.ShowDeskBand(ref deskId);
                // PreserveSig returns the raw HRESULT, so any nonzero code becomes an exception,
                // including a positive success code such as S_FALSE (1).
                if (hResult != 0)
                    throw new Exception("Error while trying to show deskband: " + hResult);
                trayDeskband.DeskBandRegistrationChanged();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The COM reference is dropped at once instead of at garbage collection, and the
                // null check skips this when creation or the cast failed.
                if ((trayDeskband != null) && Marshal.IsComObject(trayDeskband))
                    Marshal.ReleaseComObject(trayDeskband);
            }
        }

        public static void HideBandObject()
        {
            ITrayDeskband trayDeskband = null;
            Type tType = Type.GetTypeFromCLSID(new Guid("E6442437-6C68-4f52-94DD-2CFED267EFB9"));
            try
            {
                trayDeskband = (ITrayDeskband)Activator.CreateInstance(tType);
                trayDeskband.DeskBandRegistrationChanged();
                // The HRESULT is checked here the same way as in ShowBandObject.
                int hResult = trayDeskband.HideDeskBand(ref deskId);
                if (hResult != 0)
                    throw new Exception("Error while trying to hide deskband: " + hResult);
                trayDeskband.DeskBandRegistrationChanged();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if ((trayDeskband != null) && Marshal.IsComObject(trayDeskband))
                    Marshal.ReleaseComObject(trayDeskband);
            }
        }

        public static bool BandObjectIsVisible()
        {
            ITrayDeskband trayDeskband = null;
            Type tType = Type.GetTypeFromCLSID(new Guid("E6442437-6C68-4f52-94DD-2CFED267EFB9"));
            try
            {
                trayDeskband = (ITrayDeskband)Activator.CreateInstance(tType);
                trayDeskband.DeskBandRegistrationChanged();
                int hResult = trayDeskband.IsDeskBandShown(ref deskId);
                // Any nonzero HRESULT counts as not shown, so S_FALSE (1) yields false, while zero
                // falls through to the final return true.
                if (hResult != 0)
                    return false;
                trayDeskband.DeskBandRegistrationChanged();
            }
            catch (Exception ex)
            {
                MessageBox.Show("[BandObjectIsVisible] " + ex.Message);
            }
            finally
            {
                if ((trayDeskband != null) && Marshal.IsComObject(trayDeskband))
                    Marshal.ReleaseComObject(trayDeskband);
            }

            return true;
        }

        public static bool BandObjectIsRegistered()
        {
            try
            {
                // OpenSubKey opens the key read-only and returns null when it is absent, which
                // leads to false.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\{776C70C9-8C1B-4B50-AF4A-D2D21D712380}"))
                {
                    if (key != null)
                        return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("[BandObjectIsRegistered] " + ex.Message);
            }

            return false;
        }
    }

    /// <summary>
    /// PreserveSig makes each method return its HRESULT. The declaration order sets the vtable
    /// slots, so it must match the native interface.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [Guid("6D67E846-5B9C-4db8-9CBC-DDE12F4254F1")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ITrayDeskband
    {
        [PreserveSig]
        int ShowDeskBand([In, MarshalAs(UnmanagedType.Struct)] ref Guid clsid);

        [PreserveSig]
        int HideDeskBand([In, MarshalAs(UnmanagedType.Struct)] ref Guid clsid);

        [PreserveSig]
        int IsDeskBandShown([In, MarshalAs(UnmanagedType.Struct)] ref Guid clsid);

        [PreserveSig]
        int DeskBandRegistrationChanged();
    }
}
