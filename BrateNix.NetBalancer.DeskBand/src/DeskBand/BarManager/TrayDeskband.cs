/*
 * Shows, hides and queries a shell desk band through a COM object that is created from a fixed
 * CLSID and used through ITrayDeskband. It also checks whether the band's CLSID is registered
 * under HKEY_CLASSES_ROOT. Each COM method creates its own instance, signals a registration
 * change, makes one request with the band's CLSID, and releases the instance in finally. Errors
 * raised inside the try blocks are shown in a message box rather than rethrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DeskBand.BarManager
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public static class TrayDeskband
    {
        /// <summary>
        /// A nonzero HRESULT from ShowDeskBand is turned into an exception, so it ends up in the
        /// same message box as COM failures, with the raw code shown as a signed decimal.
        /// </summary>
        public static void ShowBandObject()
        {
            ITrayDeskband trayDeskband = null;
            Type type = Type.GetTypeFromCLSID(new Guid("E6442437-6C68-4f52-94DD-2CFED267EFB9"));
            try
            {
                trayDeskband = (ITrayDeskband)Activator.CreateInstance(type);
                Guid guid = new Guid("E5AC04F1-455F-4548-AA78-4E22F0A05CB4");
                // Registration is signalled before the request and again after it succeeds; when
                // rc is nonzero the throw skips the second call.
                trayDeskband.DeskBandRegistrationChanged();

                int rc = trayDeskband.ShowDeskBand(ref guid);

                if (rc != 0)
                {
                    throw new Exception("Error while trying to show deskband: " + rc);
                }
                trayDeskband.DeskBandRegistrationChanged();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The variable is still null if CreateInstance or the cast failed. Releasing the
                // wrapper here drops its reference at once instead of waiting for garbage
                // collection.
                if (trayDeskband != null && Marshal.IsComObject(trayDeskband))
                {
                    Marshal.ReleaseComObject(trayDeskband);
                }
            }
        }

        /// <summary>
        /// Follows ShowBandObject step for step, but calls HideDeskBand and uses a different error
        /// text.
        /// </summary>
        public static void HideBandObject()
        {
            ITrayDeskband trayDeskband = null;
            Type type = Type.GetTypeFromCLSID(new Guid("E6442437-6C68-4f52-94DD-2CFED267EFB9"));
            try
            {
                trayDeskband = (ITrayDeskband)Activator.CreateInstance(type);
                Guid guid = new Guid("E5AC04F1-455F-4548-AA78-4E22F0A05CB4");
                trayDeskband.DeskBandRegistrationChanged();

                int rc = trayDeskband.HideDeskBand(ref guid);

                if (rc != 0)
                {
                    throw new Exception("Error while trying to hide deskband: " + rc);
                }
                trayDeskband.DeskBandRegistrationChanged();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (trayDeskband != null && Marshal.IsComObject(trayDeskband))
                {
                    Marshal.ReleaseComObject(trayDeskband);
                }
            }
        }

        public static bool BandObjectIsVisible()
        {
            ITrayDeskband trayDeskband = null;
            Type type = Type.GetTypeFromCLSID(new Guid("E6442437-6C68-4f52-94DD-2CFED267EFB9"));
            try
            {
                trayDeskband = (ITrayDeskband)Activator.CreateInstance(type);
                Guid guid = new Guid("E5AC04F1-455F-4548-AA78-4E22F0A05CB4");
                trayDeskband.DeskBandRegistrationChanged();

                int rc = trayDeskband.IsDeskBandShown(ref guid);

                // Any nonzero return code counts as not shown; the finally block still runs on
                // this early return.
                if (rc != 0)
                {
                    return false;
                }

                trayDeskband.DeskBandRegistrationChanged();
            }
            catch (Exception ex)
            {
                MessageBox.Show("[BandObjectIsVisible] " + ex.Message);
            }
            finally
            {
                if (trayDeskband != null && Marshal.IsComObject(trayDeskband))
                {
                    Marshal.ReleaseComObject(trayDeskband);
                }
            }
            return true;
        }

        public static bool BandObjectIsRegistered()
        {
            try
            {
                // OpenSubKey returns null when the key is absent, so the band counts as registered
                // only if its CLSID key exists; the key's contents are not read.
                using (RegistryKey bandObjectKey = Registry.ClassesRoot.OpenSubKey("CLSID\\{E5AC04F1-455F-4548-AA78-4E22F0A05CB4}"))
                {
                    if (bandObjectKey != null)
                    {
                        return true;
                    }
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
    /// For a ComImport IUnknown interface, methods map to vtable slots in declaration order, so
    /// reordering them breaks calls. PreserveSig returns each HRESULT as an int instead of
    /// throwing.
    /// </summary>
    [Guid("6D67E846-5B9C-4db8-9CBC-DDE12F4254F1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ITrayDeskband
    {
        [PreserveSig]
        int ShowDeskBand([In, MarshalAs(UnmanagedType.Struct)]ref Guid clsid);
        [PreserveSig]
        int HideDeskBand([In, MarshalAs(UnmanagedType.Struct)]ref Guid clsid);
        [PreserveSig]
        int IsDeskBandShown([In, MarshalAs(UnmanagedType.Struct)]ref Guid clsid);
        [PreserveSig]
        int DeskBandRegistrationChanged();
    }
}
