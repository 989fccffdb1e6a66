using System.Runtime.InteropServices;
using System.Text;
using ResizePicture.Shared;

namespace ResizePicture.App;

internal static class Program
{
    private const uint MB_OK = 0x00000000;
    private const uint MB_ICONINFORMATION = 0x00000040;
    private const uint MB_ICONERROR = 0x00000010;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(nint hWnd, string text, string caption, uint type);

    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            UiTheme.Initialize();
            // Sebelum Application.Run agar pixel DPI benar dari awal (hindari form blur
            // / proporsi kacau setelah EnableVisualStyles menerapkan manifest DPI awal).
            // net48 has no SetHighDpiMode; App.config's DpiAwareness key sets PerMonitorV2 there.
#if NET
            System.Windows.Forms.Application.SetHighDpiMode(
                System.Windows.Forms.HighDpiMode.PerMonitorV2);
#endif
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            return Run(args);
        }
        catch (Exception e)
        {
            // Full exception text, including the stack trace, is shown because Main is the last
            // handler for both modes.
            Show($"Terjadi kesalahan tidak terduga:\n\n{e}", isError: true);
            return 1;
        }
    }

    private static int Run(string[] args)
    {
        string? presetParam = null;
        string? listPath = null;
        int? customWidth = null;
        int? customPercent = null;
        var quiet = false;
        var rest = new List<string>();

        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--about":
                {
                    // Hanya satu jendela About sekaligus — klik Settings di kanan
                    // bawah beberapa kali TIDAK membuka duplikat.
                    using var aboutMutex = new Mutex(false, @"Local\ResizePicture.App.About");
                    bool ownsAbout;
                    try
                    {
                        // A zero timeout means a second About request returns at once instead of
                        // waiting for the first window to close.
                        ownsAbout = aboutMutex.WaitOne(0);
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex is still acquired by this thread, so it counts as
                        // ownership.
                        ownsAbout = true;
                    }
                    if (!ownsAbout)
                    {
                        return 0;
                    }

                    try
                    {
                        AboutForm.ShowAbout();
                    }
                    finally
                    {
                        // ReleaseMutex throws when this thread does not hold the mutex; the
                        // exception is swallowed so exiting About never reports an error.
                        try { aboutMutex.ReleaseMutex(); } catch { /* sudah dilepas */ }
                    }
                    return 0;
                }
                // Each value flag consumes the next argument only when one exists; a trailing flag
                // without a value falls through to default and is treated as a file path.
                case "--preset" when i + 1 < args.Length:
                    presetParam = args[++i];
                    break;
                case "--list" when i + 1 < args.Length:
                    listPath = args[++i];
                    break;
                case "--width" when i + 1 < args.Length:
                    // A non-numeric width or percent is dropped silently, which later leaves a
                    // custom preset without a size.
                    if (int.TryParse(args[++i], out var w))
                    {
                        customWidth = w;
                    }
                    break;
                case "--percent" when i + 1 < args.Length:
                    if (int.TryParse(args[++i], out var p))
                    {
                        customPercent = p;
                    }
                    break;
                case "--quiet":
                    quiet = true;
                    break;
                case "--":
                    rest.AddRange(args.Skip(i + 1));
                    i = args.Length;
                    break;
                default:
                    rest.Add(args[i]);
                    break;
            }
        }

        if (presetParam is null)
        {
            if (quiet)
            {
                Console.Error.WriteLine("Parameter --preset wajib diisi.");
            }
            else
            {
                Show(
                    "Parameter --preset wajib diisi.\n\nContoh:\nResizePicture.App.exe --preset w1920 --list files.txt",
                    isError: true);
            }
            return 2;
        }

        var isCustom = presetParam.Equals("custom", StringComparison.OrdinalIgnoreCase);

        Presets.Definition? preset = null;
        // Width takes precedence over percent when both are given; with neither, only quiet mode
        // stops here and the null preset reaches ResultForm otherwise.
        if (isCustom)
        {
            if (customWidth is { } wPx)
            {
                preset = new Presets.Definition(
                    "custom",
                    $"Ukuran sendiri — maks {wPx} px",
                    MaxWidth: wPx,
                    ScalePercent: null);
            }
            else if (customPercent is { } pPct)
            {
                preset = new Presets.Definition(
                    "custom",
                    $"Ukuran sendiri — {pPct}% dari asli",
                    MaxWidth: null,
                    ScalePercent: pPct);
            }
            else if (quiet)
            {
                Console.Error.WriteLine(
                    "Preset custom butuh --width <px> atau --percent <1-100>.");
                return 2;
            }
        }

        // Presets.Find is only consulted for non-custom names, so "custom" cannot be shadowed by a
        // named preset.
        if (!isCustom)
        {
            preset = Presets.Find(presetParam);
            if (preset is null)
            {
                if (quiet)
                {
                    Console.Error.WriteLine("Preset tidak dikenal: " + presetParam);
                }
                else
                {
                    Show("Preset tidak dikenal: " + presetParam, isError: true);
                }
                return 2;
            }
        }

        if (listPath is not null)
        {
            if (!File.Exists(listPath))
            {
                if (quiet)
                {
                    // Quiet mode has no console to see, so this error is written to the last-run
                    // log in the temp folder instead.
                    try
                    {
                        var diagPath = Path.Combine(Path.GetTempPath(), "ResizePicture.last.log");
                        File.WriteAllText(diagPath, "File list tidak ditemukan: " + listPath);
                    }
                    catch { /* ignore */ }
                }
                else
                {
                    Show("File list tidak ditemukan:\n" + listPath, isError: true);
                }
                return 2;
            }
            rest.AddRange(
                File.ReadAllLines(listPath)
                    .Where(line => !string.IsNullOrWhiteSpace(line))
                    .Select(line => line.Trim()));
            // The list file is consumed once read; deleting it is best effort and a failure does
            // not stop the run.
            TryDelete(listPath);
        }

        // Paths are de-duplicated case-insensitively, matching Windows file names, so one image is
        // not resized twice in a run.
        var files = rest.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (files.Count == 0)
        {
            if (quiet)
            {
                Console.Error.WriteLine("Tidak ada file untuk diproses.");
            }
            else
            {
                Show("Tidak ada file untuk diproses.", isError: true);
            }
            return 2;
        }

        var batchKey = isCustom ? "custom" : preset!.Id;

        if (quiet)
        {
            IReadOnlyList<string> batch = files;
            // Without a list file the arguments are handed to Batching.TryJoin; when it returns
            // false this process exits with 0 and processes nothing.
            if (listPath is null)
            {
                if (!Batching.TryJoin(batchKey, files, out var joined))
                {
                    return 0;
                }
                batch = joined;
            }

            string report;
            int failCount;
            try
            {
                report = ResizeBatch(batch, preset, null, out failCount);
            }
            finally
            {
                // Finish pairs with the TryJoin above and sits in finally so it runs even when a
                // resize throws.
                if (listPath is null)
                {
                    Batching.Finish();
                }
            }

            try
            {
                var diagPath = Path.Combine(Path.GetTempPath(), "ResizePicture.last.log");
                File.WriteAllText(diagPath, report);
            }
            catch { /* ignore */ }

            // Skipped files do not fail the run; only a Failed status makes the exit code 1.
            return failCount > 0 ? 1 : 0;
        }

        using var form = new ResultForm(files, preset, isCustom, listPath is null);
        System.Windows.Forms.Application.Run(form);
        return form.ExitCode;
    }

    /// <summary>
    /// Resizes every file of the batch and returns the report shared by the quiet log and
    /// ResultForm's summary; progress, when given, gets the count of files done after each file.
    /// </summary>
    internal static string ResizeBatch(
        IReadOnlyList<string> batch,
        Presets.Definition? preset,
        Action<int>? progress,
        out int failCount)
    {
        int okCount = 0, skipCount = 0;
        failCount = 0;
        var problems = new List<string>();

        foreach (var file in batch)
        {
            // Guards the custom preset that had neither width nor percent; throwing lands
            // in Main's handler and returns 1.
            if (preset is null)
            {
                throw new InvalidOperationException("custom tanpa ukuran (internal)");
            }
            var r = ImageResizer.Resize(file, preset);
            switch (r.Status)
            {
                case ImageResizer.Status.Ok:
                    okCount++;
                    break;
                case ImageResizer.Status.Skipped:
                    skipCount++;
                    problems.Add($"• Lewat: {Path.GetFileName(file)} — {r.Detail}");
                    break;
                default:
                    failCount++;
                    problems.Add($"• Gagal: {Path.GetFileName(file)} — {r.Detail}");
                    break;
            }
            progress?.Invoke(okCount + skipCount + failCount);
        }

        var report = new StringBuilder();
        report.AppendLine($"Preset: {preset?.Title ?? "Ukuran sendiri"}");
        report.AppendLine($"Selesai: {okCount} berhasil, {skipCount} dilewati, {failCount} gagal (dari {batch.Count} file).");
        if (problems.Count > 0)
        {
            report.AppendLine();
            // The report lists at most 15 problems and summarises the rest as a count, e.g. 20
            // problems show 15 lines plus "… dan 5 lainnya".
            foreach (var line in problems.Take(15))
            {
                report.AppendLine(line);
            }
            if (problems.Count > 15)
            {
                report.AppendLine($"… dan {problems.Count - 15} lainnya.");
            }
        }
        return report.ToString();
    }

    private static void Show(string text, bool isError)
    {
        MessageBoxW(
            IntPtr.Zero,
            text,
            "Resize Picture",
            MB_OK | (isError ? MB_ICONERROR : MB_ICONINFORMATION));
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); } catch { /* ignore */ }
    }
}
