using ResizePicture.Shared;

namespace ResizePicture.App;

// Window of a run with a window: progress while the pictures are resized, then the summary.
internal sealed class ResultForm : Form
{
    private List<string> _files;
    private Presets.Definition? _preset;
    private readonly bool _useBatching;
    private readonly string _batchKey;

    /// <summary>
    /// True once TryJoin made this invocation the leader; it then owes Batching.Finish when the
    /// window closes.
    /// </summary>
    private bool _leader;

    private readonly Label _heading = new();
    private readonly Label _status = new();
    private readonly ProgressBar _progress = new();
    private readonly TextBox _summary = new();
    private readonly Button _closeButton = new();

    /// <summary>
    /// 1 when a file failed, else 0; also 0 when the leader took the files or the size was
    /// cancelled.
    /// </summary>
    public int ExitCode { get; private set; }

    public ResultForm(List<string> files, Presets.Definition? preset, bool isCustom, bool useBatching)
    {
        _files = files;
        _preset = preset;
        _useBatching = useBatching;
        // The same key as the quiet run, so both kinds of invocation batch together.
        _batchKey = isCustom ? "custom" : preset!.Id;

        Text = "Resize Picture";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(440, 330);
        AutoScaleMode = AutoScaleMode.Dpi;
        UiTheme.Style(this);

        _heading.Text = "Sedang me-resize gambar…";
        _heading.Font = UiTheme.Font(11.5f, FontStyle.Bold);
        _heading.ForeColor = UiTheme.TextPrimary;
        _heading.AutoSize = true;
        _heading.Location = new Point(28, 24);

        _status.Font = UiTheme.Font(9.5f);
        _status.ForeColor = UiTheme.TextSecondary;
        _status.AutoSize = true;
        _status.Location = new Point(30, 56);

        _progress.Location = new Point(30, 80);
        _progress.Size = new Size(380, 16);

        _summary.Multiline = true;
        _summary.ReadOnly = true;
        _summary.ScrollBars = ScrollBars.Vertical;
        _summary.Font = UiTheme.Font(9.5f);
        _summary.ForeColor = UiTheme.TextPrimary;
        _summary.BackColor = UiTheme.CardBg;
        _summary.BorderStyle = BorderStyle.FixedSingle;
        _summary.Location = new Point(30, 110);
        _summary.Size = new Size(380, 146);
        _summary.Visible = false;

        _closeButton.Text = "Tutup";
        _closeButton.Location = new Point(322, 276);
        _closeButton.Size = new Size(88, 34);
        UiTheme.StyleButton(_closeButton, primary: true);
        // Enabled only once the summary is shown.
        _closeButton.Enabled = false;
        _closeButton.Click += (_, _) => Close();

        Controls.Add(_heading);
        Controls.Add(_status);
        Controls.Add(_progress);
        Controls.Add(_summary);
        Controls.Add(_closeButton);
        AcceptButton = _closeButton;
    }

    protected override void OnLoad(EventArgs e)
    {
        // Joined before the window first shows, so an invocation whose files the leader took
        // ends with exit code 0 and no window.
        if (_useBatching)
        {
            if (!Batching.TryJoin(_batchKey, _files, out var all))
            {
                Close();
                return;
            }
            _leader = true;
            _files = all;
        }
        base.OnLoad(e);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // A custom run without a size asks once; cancelling ends the run without resizing.
        _preset ??= CustomSizeForm.Prompt(this);
        if (_preset is null)
        {
            Close();
            return;
        }

        var preset = _preset;
        _heading.Text = preset.Title;
        _progress.Maximum = _files.Count;
        ShowProgress(0);

        // Resized off the UI thread; the bar and the summary are updated back on it.
        Task.Run(() =>
        {
            var report = Program.ResizeBatch(
                _files,
                preset,
                done => BeginInvoke(() => ShowProgress(done)),
                out var failCount);
            return (report, failCount);
        }).ContinueWith(work => BeginInvoke(() => ShowSummary(work)));
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Every run ends by closing this window, on the UI thread that joined and so owns the
        // batch mutex.
        if (_leader)
        {
            Batching.Finish();
        }
        base.OnFormClosed(e);
    }

    private void ShowSummary(Task<(string Report, int FailCount)> work)
    {
        // GetResult throws here, on the UI thread, whatever the resize threw.
        var (report, failCount) = work.GetAwaiter().GetResult();
        ExitCode = failCount > 0 ? 1 : 0;
        _heading.Text = "Selesai";
        _summary.Text = report.TrimEnd();
        _summary.Visible = true;
        _closeButton.Enabled = true;
        _closeButton.Focus();
    }

    private void ShowProgress(int done)
    {
        _progress.Value = done;
        _status.Text = $"{done} dari {_files.Count} file";
    }
}
