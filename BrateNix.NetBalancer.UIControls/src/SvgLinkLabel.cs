/*
 * A LinkLabel that draws an SVG icon in its side padding, tinted to match its check state, and can
 * swap its text for hover text with a short animation. Setting SvgMarkup parses the markup into
 * SvgImage, and UpdateImages then renders and tints one bitmap per state. The CheckState setter
 * and the mouse enter and leave handlers pick LinkColor and currentImage, and OnPaint draws that
 * image and an optional arrow. The enter handler saves the text, back colour and location, and the
 * leave handler restores them. The tint colours are baked in when UpdateImages runs, so they
 * should be set before the SVG.
 */
using Svg;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

public partial class SvgLinkLabel : LinkLabel
{
    private const int IDC_HAND = 32649;

    [DllImport("user32.dll", EntryPoint = "LoadCursor", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr LoadCursor(IntPtr instance, int cursorName);

    /// <summary>
    /// A downward triangle 10 pixels wide and 5 tall. OnPaint draws it after moving the origin near
    /// the right edge.
    /// </summary>
    private static readonly Point[] arrowPoints = new Point[]
    {
        new Point(0, 0),
        new Point(10, 0),
        new Point(5, 5)
    };

    /// <summary>
    /// Saved on mouse enter and restored on mouse leave, together with originalLocation and
    /// baseText.
    /// </summary>
    private Color originalBackColor;

    private string baseText;

    /// <summary>
    /// Null means indeterminate. The CheckState setter and the leave handler colour null like
    /// unchecked, while the enter handler uses the indeterminate colour.
    /// </summary>
    private bool? checkState;

    private Point originalLocation;

    /// <summary>
    /// Kept apart from BackgroundImage so that hover can clear the background and leaving can put
    /// it back.
    /// </summary>
    private Bitmap imageOverlay;

    private SvgDocument svgImage;

    /// <summary>
    /// The tinted copies come from UpdateImages. currentImage points at one of the three state
    /// images, and OnPaint uses disabledImage instead while Enabled is false.
    /// </summary>
    private Bitmap disabledImage;

    private Bitmap uncheckedImage;

    private Bitmap indeterminateImage;

    private Bitmap checkedImage;

    private Bitmap currentImage;

    private string svgMarkup;

    private string hoverText;

    private bool showArrow;

    /// <summary>
    /// Makes sure the 24-pixel left padding is added only once, however often SvgImage is set.
    /// </summary>
    private bool paddingApplied;

    /// <summary>
    /// The hover animation loops check this flag after each DoEvents, so a leave event can cut an
    /// animation short.
    /// </summary>
    private bool isMouseOutside = true;

    private Color indeterminateLinkColor = Color.Red;

    private Color uncheckedLinkColor = Color.DodgerBlue;

    private Color checkedLinkColor = Color.Red;

    private bool reserveImagePadding = true;

    private bool clearImageOnHover = true;

    /// <summary>
    /// OnMouseMove swaps the stock Hand cursor for this one.
    /// </summary>
    private Cursor handCursor = SvgLinkLabel.SystemHandCursor();

    public SvgLinkLabel()
    {
        this.AutoSize = true;
        this.LinkBehavior = LinkBehavior.NeverUnderline;
        this.BackgroundImageLayout = ImageLayout.None;
        this.Cursor = Cursors.Hand;
        this.CurrentLinkColor = this.UncheckedLinkColor;
        this.MouseClick += new MouseEventHandler(this.OnMouseClickHandler);
        this.MouseEnter += new EventHandler(this.OnMouseEnterHandler);
        this.MouseLeave += new EventHandler(this.OnMouseLeaveHandler);
    }

    [Browsable(true)]
    public Color IndeterminateLinkColor
    {
        get
        {
            return this.indeterminateLinkColor;
        }
        set
        {
            this.indeterminateLinkColor = value;
        }
    }

    [Browsable(true)]
    public Color UncheckedLinkColor
    {
        get
        {
            return this.uncheckedLinkColor;
        }
        set
        {
            this.uncheckedLinkColor = value;
        }
    }

    [Browsable(true)]
    public Color CheckedLinkColor
    {
        get
        {
            return this.checkedLinkColor;
        }
        set
        {
            this.checkedLinkColor = value;
        }
    }

    [Browsable(true)]
    public bool ReserveImagePadding
    {
        get
        {
            return this.reserveImagePadding;
        }
        set
        {
            this.reserveImagePadding = value;
        }
    }

    /// <summary>
    /// Unless CheckState is true, setting this also overwrites UncheckedLinkColor. For example,
    /// with CheckState null, setting Green makes both LinkColor and UncheckedLinkColor Green.
    /// </summary>
    public Color CurrentLinkColor
    {
        get
        {
            return this.LinkColor;
        }
        set
        {
            bool? nullable = this.CheckState;
            // The condition is true for both null and false.
            if (!nullable.HasValue || !nullable.GetValueOrDefault())
            {
                this.UncheckedLinkColor = value;
            }
            this.LinkColor = value;
        }
    }

    public bool ShowArrow
    {
        get
        {
            return this.showArrow;
        }
        set
        {
            this.showArrow = value;
            this.UpdateImages();
        }
    }

    public void SetBaseText(string text)
    {
        // baseText is what the mouse leave handler restores after hover text.
        this.baseText = text;
        this.Text = text;
    }

    private bool IsRightAligned
    {
        get
        {
            ContentAlignment alignment = this.TextAlign;
            return alignment == ContentAlignment.TopRight
                || alignment == ContentAlignment.MiddleRight
                || alignment == ContentAlignment.BottomRight;
        }
    }

    public string HoverText
    {
        get
        {
            return this.hoverText;
        }
        set
        {
            // The shown text is replaced only when it currently is the hover text, as it is while
            // hovering.
            bool showsHoverText = this.Text == this.hoverText;
            this.hoverText = value;
            if (showsHoverText)
            {
                this.Text = value;
            }
        }
    }

    public bool? CheckState
    {
        get
        {
            return this.checkState;
        }
        set
        {
            this.checkState = value;
            if (this.checkState.HasValue)
            {
                // This goes through CurrentLinkColor, so for false the unchecked colour is written
                // back onto itself.
                this.CurrentLinkColor = this.checkState.GetValueOrDefault() ? this.CheckedLinkColor : this.UncheckedLinkColor;
                this.currentImage = this.checkState.GetValueOrDefault() ? this.checkedImage : this.uncheckedImage;
            }
            else
            {
                this.CurrentLinkColor = this.UncheckedLinkColor;
                this.currentImage = this.uncheckedImage;
            }
            this.Invalidate();
        }
    }

    public Bitmap ImageOverlay
    {
        get
        {
            return this.imageOverlay;
        }
        set
        {
            this.imageOverlay = value;
            // With ClearImageOnHover set, the enter handler clears BackgroundImage and the leave
            // handler sets it again from this field.
            this.BackgroundImage = this.ImageOverlay;
            if (value != null)
            {
                // A single-space text keeps the label non-empty and still lets OnPaint draw the
                // arrow, which needs blank or one-character text.
                this.Text = " ";
            }
        }
    }

    public bool ClearImageOnHover
    {
        get
        {
            return this.clearImageOnHover;
        }
        set
        {
            this.clearImageOnHover = value;
        }
    }

    private Size ContentSize
    {
        get
        {
            // For example, a 100x24 client area with 24 pixels of left padding gives 76x24.
            return new Size(this.ClientSize.Width - this.Padding.Horizontal, this.ClientSize.Height - this.Padding.Vertical);
        }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public Cursor HandCursor
    {
        get
        {
            return this.handCursor;
        }
        set
        {
            this.handCursor = value;
        }
    }

    protected override void OnMouseMove(MouseEventArgs value)
    {
        base.OnMouseMove(value);
        // LinkLabel's own cursor logic may set Hand. This is replaced on every move.
        if (this.OverrideCursor == Cursors.Hand)
        {
            this.OverrideCursor = this.HandCursor;
        }
        if (this.Cursor == Cursors.Hand)
        {
            this.Cursor = this.HandCursor;
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public SvgDocument SvgImage
    {
        get
        {
            return this.svgImage;
        }
        set
        {
            this.svgImage = value;
            this.UpdateImages();
        }
    }

    private void UpdateImages()
    {
        // If ReserveImagePadding is false, the padding is left as the caller set it.
        if (this.svgImage != null && this.ReserveImagePadding && !this.paddingApplied)
        {
            this.paddingApplied = true;
            this.Padding = new Padding(24, 0, 0, 0);
        }
        Bitmap bitmap;
        // One dimension comes from the padding and the other is passed as 0, so the icon keeps its
        // proportions. With left padding 24 and content height 30, the icon is drawn 22 pixels
        // wide. With content height 20, neither padding branch applies if the right padding is 0,
        // and it is drawn 18 pixels high.
        if (this.ContentSize.Height > this.Padding.Left && this.Padding.Left > 0)
        {
            bitmap = this.svgImage?.Draw(this.Padding.Left - 2, 0);
        }
        else if ((this.ContentSize.Height > this.Padding.Right) && (this.Padding.Right > 0))
        {
            bitmap = this.svgImage?.Draw(this.Padding.Right - 2, 0);
        }
        else
        {
            bitmap = this.svgImage?.Draw(0, this.ContentSize.Height - 2);
        }

        if (bitmap != null)
        {
            // All four copies are tinted from one raster, and the source is then disposed. A later
            // colour change needs a new SvgImage or ShowArrow assignment to take effect.
            this.disabledImage = this.ColorizeImage(bitmap, this.DisabledLinkColor);
            this.indeterminateImage = this.ColorizeImage(bitmap, this.IndeterminateLinkColor);
            this.checkedImage = this.ColorizeImage(bitmap, this.CheckedLinkColor);
            this.uncheckedImage = this.ColorizeImage(bitmap, this.UncheckedLinkColor);
            // The current image is matched by colour, testing unchecked first and then
            // indeterminate. Any other colour selects the checked image.
            this.currentImage = ((this.CurrentLinkColor == this.UncheckedLinkColor) ? this.uncheckedImage : ((this.CurrentLinkColor == this.IndeterminateLinkColor) ? this.indeterminateImage : this.checkedImage));
            bitmap.Dispose();
            return;
        }
        // With no SVG, the state images are cleared, so OnPaint draws no icon while enabled.
        this.currentImage = null;
        this.indeterminateImage = (this.uncheckedImage = (this.checkedImage = null));
    }

    [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
    public string SvgMarkup
    {
        get
        {
            return this.svgMarkup;
        }
        set
        {
            this.svgMarkup = value;
            // Blank markup clears the image. Otherwise the text is encoded as ASCII, so any
            // non-ASCII character becomes a question mark before parsing.
            if (string.IsNullOrWhiteSpace(this.svgMarkup))
            {
                this.SvgImage = null;
                return;
            }
            using (MemoryStream memoryStream = new MemoryStream(Encoding.ASCII.GetBytes(value)))
            {
                this.SvgImage = SvgDocument.Open<SvgDocument>(memoryStream);
            }
        }
    }

    protected override void OnPaint(PaintEventArgs value)
    {
        base.OnPaint(value);
        Bitmap bitmap = this.Enabled ? this.currentImage : this.disabledImage;
        if (bitmap != null)
        {
            // An icon is drawn only when there is side padding to hold it.
            if (this.Padding.Left > 0 || this.Padding.Right > 0)
            {
                Point point;
                // While hovered and right-aligned, the icon is centred in the right padding, which
                // the enter handler moved there. Otherwise it is centred in the left padding.
                if (!this.isMouseOutside && this.IsRightAligned)
                {
                    point = new Point(this.Size.Width - this.Padding.Right / 2, this.Size.Height / 2);
                }
                else
                {
                    point = new Point(this.Padding.Left / 2, this.Size.Height / 2);
                }
                // For example, left padding 24, height 20 and a 22x22 bitmap give centre (12,10)
                // and a drawing position of (0,-1).
                Point imageLocation = new Point(point.X - bitmap.Width / 2 - 1, point.Y - bitmap.Height / 2);
                // Mono's base.OnPaint leaves the clip on the link's text, where the icon is not.
                value.Graphics.ResetClip();
                value.Graphics.DrawImage(bitmap, imageLocation);
            }
        }
        // The arrow spans from 3 pixels above the vertical middle to 2 pixels below it, 10 pixels
        // in from the right edge.
        if (this.ShowArrow && (string.IsNullOrWhiteSpace(this.Text) || this.Text.Length == 1))
        {
            using (SolidBrush solidBrush = new SolidBrush(this.CurrentLinkColor))
            {
                value.Graphics.TranslateTransform((float)(this.Width - 10), (float)(this.Height / 2 - 3));
                value.Graphics.FillPolygon(solidBrush, SvgLinkLabel.arrowPoints);
            }
        }
    }

    /// <summary>
    /// Returns true for points in the padding band or outside the control. For example, with left
    /// padding 24, X=10 counts as outside the content.
    /// </summary>
    private bool IsOutsideContent(Point location)
    {
        if (location.X >= this.Padding.Left && location.X <= this.Width - this.Padding.Right && location.Y >= this.Padding.Top)
        {
            return location.Y > this.Height - this.Padding.Bottom;
        }
        return true;
    }

    /// <summary>
    /// Clicks on the padding, such as the icon area, raise LinkClicked with a null link. Clicks on
    /// the text go through LinkLabel's own link handling.
    /// </summary>
    private void OnMouseClickHandler(object sender, MouseEventArgs args)
    {
        if (this.IsOutsideContent(args.Location))
        {
            if (this.ClientRectangle.Contains(args.Location))
            {
                this.OnLinkClicked(new LinkLabelLinkClickedEventArgs(null, args.Button));
            }
        }
    }

    private void OnMouseEnterHandler(object sender, EventArgs args)
    {
        this.isMouseOutside = false;
        // Hover clears the overlay only when ClearImageOnHover allows it. The leave handler checks
        // the same condition to restore it.
        if (this.ImageOverlay != null && this.ClearImageOnHover)
        {
            this.BackgroundImage = null;
        }
        bool? state = this.CheckState;
        this.LinkColor = state.HasValue ? (state.GetValueOrDefault() ? this.CheckedLinkColor : this.UncheckedLinkColor) : this.IndeterminateLinkColor;
        state = this.CheckState;
        this.currentImage = state.HasValue ? (state.GetValueOrDefault() ? this.checkedImage : this.uncheckedImage) : this.indeterminateImage;
        // The hover text steps run only when HoverText is non-blank. The current text and back
        // colour are saved first so that leaving can restore them.
        if (!string.IsNullOrWhiteSpace(this.HoverText))
        {
            this.baseText = this.Text;
            this.originalBackColor = this.BackColor;
            this.BackColor = Color.Beige;
            if (this.IsRightAligned)
            {
                this.originalLocation = this.Location;
                this.Text = this.HoverText;
                // Without an icon, the label first shifts 30 pixels right. With an icon, the left
                // padding moves to the right side so the icon stays after the text.
                if (this.SvgImage == null)
                {
                    this.Location = this.Location + new Size(30, 0);
                }
                else if (this.Padding.Right == 0)
                {
                    this.Padding = new Padding(0, 0, this.Padding.Left, 0);
                }
                Size textSize = TextRenderer.MeasureText(this.HoverText, this.Font);
                Point target = new Point(this.Location.X - textSize.Width, this.Location.Y);
                if (target.X < this.Location.X)
                {
                    // Each 10 ms step halves the remaining distance. Starting at X 200 with text
                    // 80 pixels wide, the target is 120 and the label passes 160, 140, 130 and
                    // 125, then snaps to 120.
                    while (Math.Abs(this.Location.X - target.X) > 5)
                    {
                        this.Location = new Point(this.Location.X + (target.X - this.Location.X) / 2, this.Location.Y);
                        Thread.Sleep(10);
                        // DoEvents lets the leave event run mid-animation. Returning here keeps
                        // the restored location from being overwritten by the next step.
                        Application.DoEvents();
                        if (this.isMouseOutside)
                        {
                            return;
                        }
                    }
                }
                this.Location = target;
                return;
            }
            // Reveals the text as the first character plus a growing tail. For "Network", it shows
            // "Nrk", then "Nork", and so on until "Network".
            for (int i = 1; i < this.HoverText.Length - 1; i++)
            {
                int start = this.HoverText.Length - i - 1;
                this.Text = this.HoverText.Substring(0, 1) + this.HoverText.Substring(start, this.HoverText.Length - start);
                // Text shorter than 10 characters pauses on every step. Longer text pauses only on
                // every third step, so it reveals faster.
                if (this.HoverText.Length < 10 || i % 3 == 0)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                    if (this.isMouseOutside)
                    {
                        return;
                    }
                }
            }
            this.Text = this.HoverText;
        }
    }

    private void OnMouseLeaveHandler(object sender, EventArgs args)
    {
        this.isMouseOutside = true;
        if (this.ImageOverlay != null && this.ClearImageOnHover)
        {
            this.BackgroundImage = this.ImageOverlay;
        }
        if (!string.IsNullOrWhiteSpace(this.HoverText))
        {
            this.Text = this.baseText;
            this.BackColor = this.originalBackColor;
            if (this.IsRightAligned)
            {
                // The saved location undoes both the slide and the 30-pixel shift. The right
                // padding then moves back to the left side.
                this.Location = this.originalLocation;
                if (this.Padding.Right != 0)
                {
                    this.Padding = new Padding(this.Padding.Right, 0, 0, 0);
                }
            }
        }
        if (this.CheckState.HasValue)
        {
            this.LinkColor = this.CheckState.GetValueOrDefault() ? this.CheckedLinkColor : this.UncheckedLinkColor;
            this.currentImage = this.CheckState.GetValueOrDefault() ? this.checkedImage : this.uncheckedImage;
            return;
        }
        // Unlike the enter handler, a null state falls back to the unchecked colour and image
        // here.
        this.LinkColor = this.UncheckedLinkColor;
        this.currentImage = this.uncheckedImage;
    }
}
