using System.Drawing.Imaging;
using ResizePicture.App;
using SkiaSharp;
using Xunit;

// The jobs share the temp folder's log, the batch queues and the UI thread state.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ResizePicture.Tests;

internal static class TestSupport
{
    public static string NewFolder() =>
        Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "resizepicture-test-" + Guid.NewGuid().ToString("N"))).FullName;

    // Writes a plain picture of the given size in the format its extension names.
    public static string Picture(string folder, string name, int width, int height)
    {
        var path = Path.Combine(folder, name);
        var ext = Path.GetExtension(name);
        if (ext is ".bmp" or ".gif")
        {
            using var gdi = new System.Drawing.Bitmap(width, height);
            gdi.Save(path, ext == ".bmp" ? ImageFormat.Bmp : ImageFormat.Gif);
            return path;
        }

        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.SteelBlue);
        using var image = SKImage.FromBitmap(bitmap);
        var format = ext switch
        {
            ".png" => SKEncodedImageFormat.Png,
            ".webp" => SKEncodedImageFormat.Webp,
            _ => SKEncodedImageFormat.Jpeg,
        };
        using var data = image.Encode(format, 90);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    // Decodes a written picture: its encoded format and size.
    public static (SKEncodedImageFormat Format, int Width, int Height) Inspect(string path)
    {
        using var codec = SKCodec.Create(path);
        return (codec.EncodedFormat, codec.Info.Width, codec.Info.Height);
    }

    /// <summary>
    /// Runs the App's entry point with these arguments on an STA thread, as Explorer starts it.
    /// onIdle is handed each open window whenever the UI thread is idle, to act as the user; it
    /// records what it sees for the test to assert afterwards.
    /// </summary>
    public static int RunApp(string[] args, Action<Form>? onIdle = null)
    {
        var exitCode = -1;
        Exception? error = null;
        var thread = new Thread(() =>
        {
            EventHandler? idle = null;
            if (onIdle is not null)
            {
                idle = (_, _) =>
                {
                    // Only the windows of this thread: other runs may have windows of their own.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToList())
                    {
                        onIdle(form);
                    }
                };
                Application.Idle += idle;
            }
            try
            {
                exitCode = (int)typeof(Program).Assembly.EntryPoint!.Invoke(null, [args])!;
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                Application.Idle -= idle;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the program did not end");
        Assert.Null(error);
        return exitCode;
    }

    public static T Find<T>(Control parent, string text) where T : Control =>
        parent.Controls.OfType<T>().Single(c => c.Text == text);
}
