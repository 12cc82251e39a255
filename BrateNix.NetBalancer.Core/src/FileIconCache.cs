/*
 * Caches icon data per file path in three dictionaries: PNG bytes of the small icon, a Base64 MD5
 * of those bytes, and Bitmaps keyed by path plus size. GetIconHash goes through GetIconBytes, so
 * hashing a path also fills the byte cache. A lookup and the insert that follows it are separate
 * steps, so two threads can both load a missing icon, and the last write wins.
 */
using JetBrains.Annotations;
using BrateNix.NetBalancer.Core.Utils;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

public static class FileIconCache
{
    [NotNull]
    private static readonly ConcurrentDictionary<string, byte[]> _smallIconCache =
        new ConcurrentDictionary<string, byte[]>();

    [NotNull]
    private static readonly ConcurrentDictionary<string, string> _iconHashCache =
        new ConcurrentDictionary<string, string>();

    [NotNull]
    private static readonly ConcurrentDictionary<string, Bitmap> _bitmapCache =
        new ConcurrentDictionary<string, Bitmap>();

    [NotNull]
    private static readonly MD5 _hasher = MD5.Create();

    [NotNull]
    public static byte[] GetIconBytes([NotNull] string p)
    {
        try
        {
            byte[] res;
            if (_smallIconCache.TryGetValue(p, out res))
            {
                return res;
            }

            res = GetSmallIcon(IconLoader.LoadIcon(p, IconSize.SmallIcon));
            _smallIconCache[p] = res;
            return res;
        }
        catch
        {
            // A failure returns an empty array and is not cached, so the next call tries to load
            // the icon again.
            return new byte[0];
        }
    }

    [NotNull]
    public static Bitmap GetIconBitmap([NotNull] string p, IconSize s = IconSize.SmallIcon)
    {
        try
        {
            Bitmap res;
            // The key joins the path with the enum's name, for example the path followed by
            // "SmallIcon".
            if (_bitmapCache.TryGetValue(p + s, out res))
            {
                return res;
            }

            // Small icons are scaled to 16x16 and other sizes are copied at their own size.
            // Callers get the shared cached instance.
            using (var icon = IconLoader.LoadIcon(p, s))
            using (var bigBmp = icon.ToBitmap())
                res = s == IconSize.SmallIcon
                    ? new Bitmap(bigBmp, 16, 16)
                    : new Bitmap(bigBmp);
            _bitmapCache[p + s] = res;
            return res;
        }
        catch
        {
            // The blank fallback is not cached.
            return new Bitmap(16, 16);
        }
    }

    [NotNull]
    public static string GetIconHash([NotNull] string p)
    {
        try
        {
            string res;
            if (_iconHashCache.TryGetValue(p, out res))
            {
                return res;
            }

            // If GetIconBytes failed, this hashes the empty array and caches that hash for the
            // path.
            var buf = GetIconBytes(p);
            // The single MD5 instance is shared by all callers, so ComputeHash runs under a lock
            // on it.
            lock (_hasher)
                res = Convert.ToBase64String(_hasher.ComputeHash(buf));
            _iconHashCache[p] = res;
            return res;
        }
        catch
        {
            ErrorReporter2.Trace("Error on file icon hash for {0}", p);
            throw;
        }
    }

    [NotNull]
    private static byte[] GetSmallIcon([NotNull] Icon icon)
    {
        using (var bmp = icon.ToBitmap())
        using (var strm = new MemoryStream())
        {
            bmp.Save(strm, ImageFormat.Png);
            return strm.ToArray();
        }
    }
}
