using System;
using System.Drawing;
using System.Windows.Forms;

public partial class SvgLinkLabel
{
    /// <summary>
    /// The system's hand cursor; WinForms' own where user32 lacks LoadCursor (Mono).
    /// </summary>
    private static Cursor SystemHandCursor()
    {
        try
        {
            return new Cursor(LoadCursor(IntPtr.Zero, IDC_HAND));
        }
        catch (TypeLoadException)
        {
            return Cursors.Hand;
        }
    }

    /// <summary>
    /// A copy of the image in one colour: each pixel takes the colour, with the pixel's own alpha.
    /// </summary>
    private Bitmap ColorizeImage(Bitmap image, Color color)
    {
        var result = new Bitmap(image.Width, image.Height);
        for (var y = 0; y < image.Height; y++)
            for (var x = 0; x < image.Width; x++)
                result.SetPixel(x, y, Color.FromArgb(image.GetPixel(x, y).A * color.A / 255, color));
        return result;
    }
}
