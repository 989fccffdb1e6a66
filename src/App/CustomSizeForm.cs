/*
 * Asks the user for a custom resize size and turns it into a preset Definition with the id
 * "custom". Prompt shows the dialog modally. The OK button parses the text box. Only on success
 * does it store the trimmed text in the current user's registry, set _definition and close with
 * OK; otherwise it shows the error label and reselects the input. The text box starts from the
 * last saved value, and typing hides the error again.
 */
using Microsoft.Win32;

namespace ResizePicture.App;

// Dialog asking for a custom target size (pixels or percent).
internal sealed class CustomSizeForm : Form
{
    /// <summary>
    /// This stays null until an OK click parses the input. Prompt reads it only for an OK result,
    /// so Cancel, Esc or closing the window all yield null.
    /// </summary>
    private Shared.Presets.Definition? _definition;
    private const string RegKey = @"Software\ResizePicture";
    private const string RegValue = "LastCustomSize";

    private readonly TextBox _input = new();
    private readonly Label _error = new();

    private CustomSizeForm()
    {
        Text = "Ukuran sendiri";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(400, 230);
        AutoScaleMode = AutoScaleMode.Dpi;
        UiTheme.Style(this);

        var heading = new Label
        {
            Text = "Berapa ukuran hasil resize-nya?",
            Font = UiTheme.Font(11.5f, FontStyle.Bold),
            ForeColor = UiTheme.TextPrimary,
            AutoSize = true,
            Location = new Point(28, 28),
        };

        _input.Font = UiTheme.Font(12);
        _input.Location = new Point(30, 68);
        _input.Size = new Size(340, 30);
        // Prefills the box with the last accepted entry, or with "1080" when none is stored or the
        // registry cannot be read.
        _input.Text = LoadLastValue();

        var hint = new Label
        {
            Text = "Isikan piksel (contoh: 1080) atau persen (contoh: 50%)",
            Font = UiTheme.Font(9),
            ForeColor = UiTheme.TextSecondary,
            AutoSize = true,
            Location = new Point(30, 108),
        };

        _error.Text = "Masukkan angka piksel (16-20000) atau persen (1-100%)";
        _error.Font = UiTheme.Font(9);
        _error.ForeColor = UiTheme.Danger;
        _error.AutoSize = true;
        _error.Location = new Point(30, 128);
        _error.Visible = false;

        var cancelButton = new Button
        {
            Text = "Batal",
            Location = new Point(188, 164),
            Size = new Size(85, 34),
        };
        UiTheme.StyleButton(cancelButton, primary: false);
        cancelButton.DialogResult = DialogResult.Cancel;

        var okButton = new Button
        {
            Text = "Mulai Resize",
            Location = new Point(283, 164),
            Size = new Size(88, 34),
        };
        UiTheme.StyleButton(okButton, primary: true);
        // The OK button has no DialogResult of its own, so an invalid entry keeps the dialog open.
        // Assigning DialogResult after a successful parse is what closes it.
        okButton.Click += (_, _) =>
        {
            if (TryParse(_input.Text, out var def))
            {
                SaveLastValue(_input.Text.Trim());
                _definition = def;
                DialogResult = DialogResult.OK;
            }
            else
            {
                _error.Visible = true;
                _input.Focus();
                _input.SelectAll();
            }
        };

        Controls.Add(heading);
        Controls.Add(_input);
        Controls.Add(hint);
        Controls.Add(_error);
        Controls.Add(cancelButton);
        Controls.Add(okButton);
        AcceptButton = okButton;
        CancelButton = cancelButton;

        // Any edit hides the error again, so the message only shows for the latest rejected
        // attempt.
        _input.TextChanged += (_, _) => _error.Visible = false;
    }

    public static Shared.Presets.Definition? Prompt(IWin32Window owner)
    {
        using var form = new CustomSizeForm();
        return form.ShowDialog(owner) == DialogResult.OK ? form._definition : null;
    }

    /// <summary>
    /// A trailing '%' selects the percent branch; anything else must be a plain pixel count. For
    /// example, " 50% " trims to "50%" and gives ScalePercent 50 with no width, and "1080" gives
    /// MaxWidth 1080. Inputs such as "8", "150%" or "1,080" are rejected, either by the range check
    /// or by the integer number style.
    /// </summary>
    private static bool TryParse(string raw, out Shared.Presets.Definition? def)
    {
        def = null;
        if (string.IsNullOrWhiteSpace(raw))
        {
            return false;
        }

        var trimmed = raw.Trim();
        // The invariant culture makes parsing independent of the user's regional number settings.
        var culture = System.Globalization.CultureInfo.InvariantCulture;

        if (trimmed.EndsWith('%'))
        {
            var number = trimmed[..^1];
            if (!int.TryParse(number, System.Globalization.NumberStyles.Integer, culture, out var pct) ||
                pct < 1 || pct > 100)
            {
                return false;
            }

            def = new Shared.Presets.Definition(
                "custom",
                $"Ukuran sendiri — {pct}% dari asli",
                MaxWidth: null,
                ScalePercent: pct
            );
            return true;
        }

        if (!int.TryParse(trimmed, System.Globalization.NumberStyles.Integer, culture, out var px) ||
            px < 16 || px > 20000)
        {
            return false;
        }

        def = new Shared.Presets.Definition(
            "custom",
            $"Ukuran sendiri — maks {px} px",
            MaxWidth: px,
            ScalePercent: null
        );
        return true;
    }

    // Remembers the last-entered size (HKCU, no admin rights needed)
    // so reopening the dialog doesn't start from the same hard-coded default every time.
    private static string LoadLastValue()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RegKey);
            // A missing key and a value that is not a string both fall back to "1080".
            return key?.GetValue(RegValue) as string ?? "1080";
        }
        catch
        {
            return "1080";
        }
    }

    private static void SaveLastValue(string value)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RegKey);
            // CreateSubKey opens the key or creates it if absent, so the first save also works.
            key?.SetValue(RegValue, value);
        }
        catch
        {
            // Remembering the last size is a convenience, not worth failing the resize over.
        }
    }
}
