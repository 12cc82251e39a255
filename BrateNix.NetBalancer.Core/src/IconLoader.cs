using BrateNix.NetBalancer.Core.Processes;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

/// <summary>
/// Loads and caches icons for files.
/// </summary>
public static class IconLoader
{
    /// <summary>
    /// Caches all icons, that had been extracted already.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Icon> IconCache = new ConcurrentDictionary<string, Icon>();

    /// <summary>
    /// Regex to match icon paths
    /// </summary>
    private static readonly Regex IconPathRegex = new Regex(@"(.\:.*\.(?:exe|dll))(?:\W*?(\d+)+)?", RegexOptions.IgnoreCase);

    /// <summary>
    /// Default icon
    /// </summary>
    private static readonly Icon DefaultIcon = Icon.FromHandle(new Bitmap(16, 16).GetHicon());

    /// <summary>
    /// Gets icon for specified file path.
    /// </summary>
    /// <param name="path">The path</param>
    /// <param name="iconType">Icon type (large/small)</param>        
    /// <returns>The icon for the path, or a blank icon if none could be loaded</returns>
    public static Icon LoadIcon(string path, IconSize iconType = IconSize.SmallIcon)
    {
        Icon icon;
        // The cache key joins the path with the icon type, so small and large icons for the same
        // file are cached separately.
        var key = path + iconType;
        if (!IconCache.TryGetValue(key, out icon))            
        {
            try
            {
                // Forward slashes become backslashes and doubled backslashes collapse, so the
                // regex sees one path form.
                path = path.Replace("/", @"\").Replace(@"\\", @"\");
                int index;
                var match = IconPathRegex.Match(path);
                // Group 1 captures a drive-rooted .exe or .dll path, and group 2 captures an
                // optional trailing icon index, as in "C:\x.dll,3". The index form extracts the
                // icon by index.
                if (match.Success && !string.IsNullOrEmpty(match.Groups[1].Value) && !string.IsNullOrEmpty(match.Groups[2].Value) 
                    && int.TryParse(match.Groups[2].Value, out index))
                {
                    path = match.Groups[1].Value;
                    var extractedLarge = new IntPtr[] { IntPtr.Zero };
                    var extractedSmall = new IntPtr[] { IntPtr.Zero };                        
                    ExtractIconEx(path, index, extractedLarge, extractedSmall, 1);
                    // Only the large handle is checked. When the small icon is requested, the
                    // small handle is used even though it was not tested.
                    if (extractedLarge[0].ToInt32() != 0)
                    {
                        icon = Icon.FromHandle(iconType != IconSize.SmallIcon ? extractedLarge[0] : extractedSmall[0]);                            
                    }
                }

                // If the path names an .exe or .dll with no index, the shell's icon for the file
                // is used.
                if (icon == null && match.Success && !string.IsNullOrEmpty(match.Groups[1].Value) && string.IsNullOrEmpty(match.Groups[2].Value))
                {
                    path = match.Groups[1].Value;
                    icon = GetSystemIcon(path, iconType);
                }

                // for animated gif files - extracts the first frame as icon
                if (icon == null && path.ToLowerInvariant().EndsWith(".gif") && File.Exists(path))
                {
                    var image = new Bitmap(path);
                    var bitmap = new Bitmap(16, 16);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        // Only the first frame is drawn. It is scaled into a 16×11 area starting 3
                        // pixels down, centring it vertically in a 16×16 icon.
                        graphics.DrawImage(image, new Rectangle(0, 3, 16, 11));
                    }
                    icon = Icon.FromHandle(bitmap.GetHicon());
                }
                
                // Any other existing file is read as an icon file. Failures fall to the catch and
                // give the blank default.
                if (icon == null && File.Exists(path))
                {
                    icon = new Icon(path);
                }

                if (icon == null)
                {
                    icon = GetSystemIcon(path, iconType);
                }
            }
            catch
            {
                // Any failure gives a shared blank 16×16 icon, which is cached like a real result,
                // so a failing path is not retried.
                icon = DefaultIcon;
            }               

            IconCache[key] = icon;
        }
        return icon;
    }

    /// <summary>
    /// Gets system icon for the specified executable.
    /// </summary>
    /// <param name="path">Path to executable</param>
    /// <param name="iconType">Icon type</param>
    [DllImport("shell32", CharSet = CharSet.Auto)]
    private static extern uint ExtractIconEx(string file, int index, IntPtr[] large, IntPtr[] small, uint count);

    private static Icon GetSystemIcon(string path, IconSize iconType)
    {
        Icon r;

        // ask the shell for the file's system icon
        var fileinfo = new ProcessInfo.SHFILEINFO(true);
        var size = Marshal.SizeOf(fileinfo);
        
        ProcessInfo.FlagsN flags = ProcessInfo.FlagsN.SHGFI_ICON | ProcessInfo.FlagsN.SHGFI_USEFILEATTRIBUTES;
        // The icon type value is added to the flags to pick the small or large shell icon. This
        // relies on the ff values matching shell flag bits.
        flags = (ProcessInfo.FlagsN)((uint)flags + (uint)iconType);

        ProcessInfo.SHGetFileInfo(ref path, 0x100, ref fileinfo, size, flags);
        if (fileinfo.hIcon.ToInt32() != 0)
        {
            r = Icon.FromHandle(fileinfo.hIcon);
        }
        else
        {
            // If the shell returns no icon, a blank one is built at 16 pixels for small or 32 for
            // large.
            var dimension = iconType == IconSize.SmallIcon ? 16 : 32;
            r = Icon.FromHandle(new Bitmap(dimension, dimension).GetHicon());
        }
        return r;
    }        
}
