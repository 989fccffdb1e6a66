using ResizePicture.App;
using ResizePicture.Shared;
using SkiaSharp;
using Xunit;
using static ResizePicture.Tests.TestSupport;

namespace ResizePicture.Tests;

public class JobTests
{
    private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "ResizePicture.last.log");

    [Fact]
    public void PresetResizeWritesSiblingCopiesInEveryFormat()
    {
        var folder = NewFolder();
        var w800 = Presets.Find("w800")!;
        var formats = new[]
        {
            (".jpg", SKEncodedImageFormat.Jpeg),
            (".png", SKEncodedImageFormat.Png),
            (".webp", SKEncodedImageFormat.Webp),
            (".bmp", SKEncodedImageFormat.Bmp),
            (".gif", SKEncodedImageFormat.Gif),
        };
        foreach (var (ext, format) in formats)
        {
            var input = Picture(folder, "a" + ext, 2000, 1000);
            var original = File.ReadAllBytes(input);

            var result = ImageResizer.Resize(input, w800);

            Assert.Equal(ImageResizer.Status.Ok, result.Status);
            Assert.Equal(Path.Combine(folder, "a_resize" + ext), result.OutputPath);
            Assert.Equal((format, 800, 400), Inspect(result.OutputPath!));
            Assert.Equal(original, File.ReadAllBytes(input));
        }

        // A second run never overwrites the first copy.
        var again = ImageResizer.Resize(Path.Combine(folder, "a.jpg"), w800);
        Assert.Equal(Path.Combine(folder, "a_resize2.jpg"), again.OutputPath);

        var small = ImageResizer.Resize(Picture(folder, "small.jpg", 640, 480), w800);
        Assert.Equal(ImageResizer.Status.Skipped, small.Status);
        Assert.False(File.Exists(Path.Combine(folder, "small_resize.jpg")));
    }

    [Fact]
    public void QuietListRunWritesTheReportAndDeletesTheList()
    {
        var folder = NewFolder();
        Picture(folder, "big.jpg", 1600, 1200);
        Picture(folder, "small.png", 300, 200);
        var list = Path.Combine(folder, "files.txt");
        // Blank lines in the list are passed over.
        File.WriteAllLines(list, new[] { "big.jpg", "small.png", "missing.jpg" }.Select(n => Path.Combine(folder, n)).Append(" "));

        var exitCode = RunApp(["--quiet", "--preset", "w800", "--list", list]);

        Assert.Equal(1, exitCode);
        Assert.False(File.Exists(list));
        Assert.Equal((SKEncodedImageFormat.Jpeg, 800, 600), Inspect(Path.Combine(folder, "big_resize.jpg")));
        var log = File.ReadAllText(LogPath);
        Assert.Contains("Preset: Lebar maks 800 px", log);
        Assert.Contains("Selesai: 1 berhasil, 1 dilewati, 1 gagal (dari 3 file).", log);
        Assert.Contains("• Lewat: small.png — sudah ≤ 800 px (300px)", log);
        Assert.Contains("• Gagal: missing.jpg — file tidak ada", log);
    }

    [Fact]
    public void ArgumentErrorsExitWithTwo()
    {
        var folder = NewFolder();
        var picture = Picture(folder, "a.jpg", 1000, 500);

        // Quiet writes the error to stderr; with a window it goes to Program.Show's message box.
        Assert.Equal(2, RunApp(["--quiet", "--preset", "custom", picture]));
        Assert.Equal(2, RunApp(["--preset", "nope", picture]));
        Assert.Empty(Directory.GetFiles(folder, "*_resize*"));
    }

    [Fact]
    public void CustomSizeComesFromWidthOrPercent()
    {
        var folder = NewFolder();
        var byWidth = Picture(folder, "w.jpg", 1000, 500);
        var byPercent = Picture(folder, "p.png", 1000, 500);
        var list = Path.Combine(folder, "files.txt");

        File.WriteAllText(list, byWidth);
        Assert.Equal(0, RunApp(["--quiet", "--preset", "custom", "--width", "500", "--list", list]));
        Assert.Contains("Preset: Ukuran sendiri — maks 500 px", File.ReadAllText(LogPath));

        File.WriteAllText(list, byPercent);
        Assert.Equal(0, RunApp(["--quiet", "--preset", "custom", "--percent", "30", "--list", list]));
        Assert.Contains("Preset: Ukuran sendiri — 30% dari asli", File.ReadAllText(LogPath));

        Assert.Equal((SKEncodedImageFormat.Jpeg, 500, 250), Inspect(Path.Combine(folder, "w_resize.jpg")));
        Assert.Equal((SKEncodedImageFormat.Png, 300, 150), Inspect(Path.Combine(folder, "p_resize.png")));
    }

    [Fact]
    public void WindowRunResizesAndReportsAFailure()
    {
        var folder = NewFolder();
        var good = Picture(folder, "a.jpg", 1000, 500);
        var broken = Path.Combine(folder, "broken.png");
        File.WriteAllText(broken, "bukan gambar");
        string? summary = null;

        var exitCode = RunApp(["--preset", "w800", good, broken], form =>
        {
            var close = Find<Button>(form, "Tutup");
            if (close.Enabled && summary is null)
            {
                summary = form.Controls.OfType<TextBox>().Single().Text;
                close.PerformClick();
            }
        });

        Assert.Equal(1, exitCode);
        Assert.Equal((SKEncodedImageFormat.Jpeg, 800, 400), Inspect(Path.Combine(folder, "a_resize.jpg")));
        Assert.Contains("Selesai: 1 berhasil, 0 dilewati, 1 gagal (dari 2 file).", summary);
        Assert.Contains("• Gagal: broken.png", summary);
    }

    [Fact]
    public void CustomRunAsksForTheSizeAndRefusesBadInput()
    {
        var folder = NewFolder();
        var picture = Picture(folder, "a.jpg", 1000, 500);
        bool? refused = null;
        var accepted = false;

        var exitCode = RunApp(["--preset", "custom", picture], form =>
        {
            if (form is CustomSizeForm && !accepted)
            {
                var input = form.Controls.OfType<TextBox>().Single();
                var error = form.Controls.OfType<Label>().Single(l => l.ForeColor == UiTheme.Danger);
                input.Text = "abc";
                Find<Button>(form, "Mulai Resize").PerformClick();
                refused = error.Visible && form.DialogResult == DialogResult.None;

                input.Text = "50%";
                Find<Button>(form, "Mulai Resize").PerformClick();
                accepted = true;
            }
            else if (form is not CustomSizeForm && Find<Button>(form, "Tutup").Enabled)
            {
                Find<Button>(form, "Tutup").PerformClick();
            }
        });

        Assert.True(refused, "bad input keeps the dialog open with the error shown");
        Assert.Equal(0, exitCode);
        Assert.Equal((SKEncodedImageFormat.Jpeg, 500, 250), Inspect(Path.Combine(folder, "a_resize.jpg")));
    }

    [Fact]
    public void SimultaneousJoinsGiveEveryFileToOneLeader()
    {
        // Explorer starts one invocation per selected file. Mono's named mutexes reach across
        // threads, not processes, so each invocation is a thread here.
        var key = "test-" + Guid.NewGuid().ToString("N");
        var results = new (bool Leader, List<string> Files)[3];
        using var start = new Barrier(results.Length);
        var threads = Enumerable.Range(0, results.Length).Select(i => new Thread(() =>
        {
            start.SignalAndWait();
            var leader = Batching.TryJoin(key, [$"f{i}.jpg"], out var all);
            results[i] = (leader, all);
            if (leader)
            {
                Batching.Finish();
            }
        })).ToList();
        threads.ForEach(t => t.Start());
        threads.ForEach(t => t.Join());

        var (_, files) = Assert.Single(results, r => r.Leader);
        Assert.Equal(["f0.jpg", "f1.jpg", "f2.jpg"], files.OrderBy(f => f));
    }

    [Fact]
    public void AboutOpensOnlyOnce()
    {
        var windows = new List<string>();
        var second = -1;

        var first = RunApp(["--about"], form =>
        {
            if (windows.Count > 0)
            {
                return;
            }
            windows.Add(form.Text);
            // A second request while the window is open returns at once without a window.
            second = RunApp(["--about"], other => windows.Add(other.Text));
            Find<Button>(form, "Tutup").PerformClick();
        });

        Assert.Equal(0, first);
        Assert.Equal(0, second);
        Assert.Equal(["Tentang Resize Picture"], windows);
    }
}
