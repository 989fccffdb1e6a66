/*
 * Builds a fixed-size About window: a painted header strip with the title, a tagline and an
 * optional app icon, followed by the assembly version, a short description, a row of badges for
 * the supported formats and a close button. Every control sits at an absolute pixel position on a
 * 440×320 client area, and colours and fonts come from UiTheme. ShowAbout is the entry point: it
 * creates the form, shows it and disposes it. The nested ChipLabel draws each format name as a
 * rounded pill.
 */
namespace ResizePicture.App;

// About window.
internal sealed class AboutForm : Form
{
    public AboutForm()
    {
        Text = "Tentang Resize Picture";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(440, 320);
        // Positions and sizes below are in pixels at the design DPI, and Dpi scaling enlarges them
        // together, so the fixed layout keeps its proportions on high-DPI screens.
        AutoScaleMode = AutoScaleMode.Dpi;
        UiTheme.Style(this);

        // --- Branded header strip: accent band + app icon clear of any text ---
        var header = new Panel { Dock = DockStyle.Top, Height = 92 };
        // The strip's background is drawn by UiTheme.PaintBrandHeader on each repaint, and the
        // title and tagline use transparent backgrounds so that painting shows through.
        header.Paint += UiTheme.PaintBrandHeader;

        var title = new Label
        {
            Text = "Resize Picture",
            ForeColor = Color.White,
            Font = UiTheme.Font(15, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(22, 16),
            BackColor = Color.Transparent,
        };

        var tagline = new Label
        {
            Text = "Produksi telbedex.example",
            ForeColor = Color.FromArgb(255, 201, 223, 255),
            Font = UiTheme.Font(9.5f),
            AutoSize = true,
            Location = new Point(24, 52),
            BackColor = Color.Transparent,
        };

        // The icon is optional, so with no AppIcon the header shows only text. At x 370 and 48 px
        // wide it ends at 418, which leaves the same 22 px right margin as the title's left
        // margin.
        if (UiTheme.AppIcon is not null)
        {
            header.Controls.Add(
                new PictureBox
                {
                    Image = UiTheme.AppIcon.ToBitmap(),
                    Size = new Size(48, 48),
                    Location = new Point(370, 22),
                    SizeMode = PictureBoxSizeMode.Zoom,
                }
            );
        }
        header.Controls.Add(title);
        header.Controls.Add(tagline);

        var version = new Label
        {
            Text = "Versi " + GetVersion(),
            Font = UiTheme.Font(10.5f, FontStyle.Bold),
            ForeColor = UiTheme.TextPrimary,
            AutoSize = true,
            Location = new Point(24, 108),
        };

        var description = new Label
        {
            Text = "Menu resize gambar langsung di klik kanan File Explorer Windows 10 & 11.\nFile asli tidak pernah ditimpa — hasil disimpan sebagai file baru.",
            Font = UiTheme.Font(9.5f),
            ForeColor = UiTheme.TextSecondary,
            AutoSize = false,
            // Shows the "&" of "10 & 11" instead of taking it as a mnemonic.
            UseMnemonic = false,
            Location = new Point(24, 132),
            Size = new Size(392, 52),
        };

        var formatsLabel = new Label
        {
            Text = "FORMAT DIDUKUNG",
            Font = UiTheme.Font(8.5f, FontStyle.Bold),
            ForeColor = UiTheme.TextSecondary,
            AutoSize = true,
            Location = new Point(24, 192),
        };

        var formats = new FlowLayoutPanel
        {
            AutoSize = false,
            Location = new Point(24, 212),
            Size = new Size(392, 32),
            WrapContents = false,
        };
        foreach (var ext in new[] { "JPG", "JPEG", "PNG", "BMP", "GIF", "WEBP" })
        {
            formats.Controls.Add(new ChipLabel(ext));
        }

        var closeButton = new Button
        {
            Text = "Tutup",
            Location = new Point(328, 268),
            Size = new Size(88, 34),
        };
        UiTheme.StyleButton(closeButton, primary: true);
        closeButton.DialogResult = DialogResult.OK;

        // The header docks to the top at 92 px high, so the other controls are placed by absolute
        // coordinates below it, starting at y 108.
        Controls.Add(header);
        Controls.Add(version);
        Controls.Add(description);
        Controls.Add(formatsLabel);
        Controls.Add(formats);
        Controls.Add(closeButton);
        AcceptButton = closeButton;
    }

    private static string GetVersion()
    {
        var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        return v is not null ? $"{v.Major}.{v.Minor}.{v.Build}" : "1.1.0";
    }

    // Pill-style format badge.
    private sealed class ChipLabel : Label
    {
        public ChipLabel(string text)
        {
            Text = text;
            Font = UiTheme.Font(8.5f, FontStyle.Bold);
            ForeColor = UiTheme.TextSecondary;
            AutoSize = false;
            TextAlign = ContentAlignment.MiddleCenter;
            Height = 26;
            Margin = new Padding(0, 3, 8, 0);
            // Width is the measured text plus 22 px, which is 11 px on each side, so a name
            // measuring 40 px gives a 62 px chip. The 3 px top margin places the 26 px chip inside
            // the 32 px high row.
            Width = TextRenderer.MeasureText(text, Font).Width + 22;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Paints the parent's colour first, so the corners outside the pill are not left blank.
            base.OnPaintBackground(e);
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            var rect = new RectangleF(0, 0, Width, Height);
            // Shrinking the rectangle by one pixel keeps the border stroke on the right and bottom
            // edges inside the control's drawable area.
            rect.Height -= 1;
            rect.Width -= 1;
            using var path = UiTheme.RoundedRect(rect, 8);
            using var fill = new SolidBrush(UiTheme.CardBg);
            g.FillPath(fill, path);
            using var pen = new Pen(UiTheme.Border);
            g.DrawPath(pen, path);
        }
    }

    // Runs the About window as a modal dialog, so the close button's DialogResult closes it.
    public static void ShowAbout()
    {
        // The using disposes the form after ShowDialog returns, because a modal dialog is only
        // hidden when it closes.
        using var form = new AboutForm();
        form.ShowDialog();
    }
}
