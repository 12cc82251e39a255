using System.Drawing;
using System.Windows.Forms;

namespace BrateNix.NetBalancer.DeskBand.Utils
{
    /// <summary>
    /// A window that shows a ready-drawn bitmap, with its alpha, as its whole face.
    /// </summary>
    public class TranspaBandForm : Form
    {
        /// <summary>
        /// The window exists from the start: its owner draws into it and moves it from other threads.
        /// </summary>
        public TranspaBandForm()
        {
            CreateHandle();
        }

        public void SetBits(Bitmap bitmap)
        {
            if (IsDisposed || !IsHandleCreated) return;
            if (ClientSize != bitmap.Size) ClientSize = bitmap.Size;
            using (var g = CreateGraphics())
            {
                g.Clear(BackColor);
                g.DrawImage(bitmap, 0, 0);
            }
        }
    }
}
