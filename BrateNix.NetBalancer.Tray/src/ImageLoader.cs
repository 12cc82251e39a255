/*
 * Loads bitmaps and the application icon from resources embedded in this assembly, caching bitmaps
 * by name so repeat requests return the same Bitmap instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

/// <summary>
/// Loads tray images and the tray icon from embedded resources
/// </summary>
static class ImageLoader
{
    /// <summary>
    /// Every read and write happens under a lock on this dictionary.
    /// </summary>
    private static readonly Dictionary<string, Bitmap> imageCache = new Dictionary<string, Bitmap>();

    /// <summary>
    /// Gets an icon image from resources with the specified name
    /// </summary>
    public static Bitmap GetTrayImage(string iconName)
    {
        try
        {
            Bitmap iconImage;

            lock (imageCache)
            {
                if (imageCache.TryGetValue(iconName, out iconImage))
                {
                    return iconImage;
                }
            }

            // The lock is released while loading, so two threads missing on the same name may both
            // load it; the later write replaces the earlier one.
            var assembly = System.Reflection.Assembly.GetAssembly(typeof(ImageLoader));
            var imageStream = assembly.GetManifestResourceStream("BrateNix.NetBalancer.Tray.Images." + iconName);
            if (imageStream != null)
            {
                iconImage = new Bitmap(imageStream);
                imageStream.Close();

                lock (imageCache)
                {
                    imageCache[iconName] = iconImage;
                }

                return iconImage;
            }

            // A missing resource returns null and is not cached, so it is looked up again on the
            // next call.
            return null;
        }
        catch (Exception ex)
        {
            throw new Exception("IconImage " + iconName + " not found.", ex);
        }
    }

    public static Icon GetTrayIcon()
    {
        try
        {
            var assembly = System.Reflection.Assembly.GetAssembly(typeof(ImageLoader));
            // Unlike bitmaps, the icon is not cached; each call creates a new Icon.
            var imageStream = assembly.GetManifestResourceStream("BrateNix.NetBalancer.Tray.icon.ico");
            if (imageStream != null)
            {
                return new Icon(imageStream);
            }

            return null;
        }
        catch (Exception ex)
        {
            throw new Exception("Cannon get tray icon.", ex);
        }
    }
}
