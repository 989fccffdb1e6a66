/*
 * Resizes one image file to a preset's size and writes the result next to the input, returning a
 * Result for expected failures instead of throwing. Resize runs in order: input checks, SkiaSharp
 * decoding, TryGetTargetSize, resampling, encoding by the input's extension, then
 * NextAvailablePath and the write. TryGetTargetSize decides whether a file is skipped, and
 * ToEncodeFormat maps the extension to an encoder. BMP and GIF output is encoded as PNG by Skia
 * first and then converted by System.Drawing.
 */
using SkiaSharp;
using ResizePicture.Shared;

namespace ResizePicture.App;

internal static class ImageResizer
{
    public enum Status { Ok, Skipped, Failed }

    /// <param name="Status">Hasil operasi.</param>
    /// <param name="OutputPath">Hanya terset saat <see cref="Status.Ok"/>.</param>
    /// <param name="Detail">Pesan tambahan.</param>
    public sealed record Result(Status Status, string? OutputPath, string Detail)
    {
        public static Result Ok(string path) => new(Status.Ok, path, "ok");
        public static Result Skipped(string detail) => new(Status.Skipped, null, detail);
        public static Result Failed(string detail) => new(Status.Failed, null, detail);
    }

    /// <summary>
    /// Resize satu gambar menurut preset, tulis sebagai sibling &lt;nama&gt;_resize.&lt;ext&gt;.
    /// Preset tanpa MaxWidth/ScalePercent (Original) dilewati.
    /// </summary>
    public static Result Resize(string inputPath, Presets.Definition preset)
    {
        if (!File.Exists(inputPath))
        {
            return Result.Failed("file tidak ada");
        }
        if (!Presets.IsImage(inputPath))
        {
            return Result.Failed("bukan format gambar yang didukung");
        }

        SKBitmap? decoded;
        try
        {
            decoded = SKBitmap.Decode(inputPath);
        }
        catch (Exception e)
        {
            return Result.Failed("decode error: " + e.Message);
        }
        // Decode reports an unreadable file by returning null rather than throwing, so both
        // outcomes end as Failed.
        if (decoded is null)
        {
            return Result.Failed("gagal decode (bukan gambar valid?)");
        }
        // From here src owns the decoded bitmap and is disposed on every return path, including a
        // skip.
        using var src = decoded;

        if (!TryGetTargetSize(src.Width, src.Height, preset, out var targetW, out var targetH, out var skipReason))
        {
            return Result.Skipped(skipReason!);
        }

        // The target size is exact, so the aspect ratio holds only because TryGetTargetSize
        // derives both sides from one scale factor.
        using var resized = src.Resize(
            new SKImageInfo(targetW, targetH),
            SKFilterQuality.High);
        if (resized is null)
        {
            return Result.Failed("resize gagal");
        }

        var encodeFormat = ToEncodeFormat(Path.GetExtension(inputPath));
        // JPEG and WEBP are lossy and get quality 90; every other format is passed 100.
        var quality = encodeFormat is SKEncodedImageFormat.Jpeg or SKEncodedImageFormat.Webp ? 90 : 100;

        // Skia has no BMP or GIF encoder: those are encoded as lossless PNG here and saved in
        // their own format by System.Drawing below.
        var viaDrawing = encodeFormat is SKEncodedImageFormat.Bmp or SKEncodedImageFormat.Gif;
        byte[] bytes;
        using (var image = SKImage.FromBitmap(resized))
        using (var data = image.Encode(viaDrawing ? SKEncodedImageFormat.Png : encodeFormat, quality))
        {
            if (data is null)
            {
                return Result.Failed("encode gagal");
            }
            bytes = data.ToArray();
        }
        if (viaDrawing)
        {
            // The PNG bytes from Skia are decoded again by System.Drawing, saved as BMP or GIF,
            // and the result replaces bytes.
            using var png = new MemoryStream(bytes);
            using var bitmap = new System.Drawing.Bitmap(png);
            using var output = new MemoryStream();
            bitmap.Save(output, encodeFormat == SKEncodedImageFormat.Bmp
                ? System.Drawing.Imaging.ImageFormat.Bmp
                : System.Drawing.Imaging.ImageFormat.Gif);
            bytes = output.ToArray();
        }

        // The output name is picked only after encoding succeeds, so a failed decode, resize or
        // encode never creates a file.
        var outputPath = NextAvailablePath(inputPath);
        try
        {
            File.WriteAllBytes(outputPath, bytes);
        }
        catch (Exception e)
        {
            return Result.Failed($"tulis file gagal: {e.Message}");
        }

        return Result.Ok(outputPath);
    }

    /// <summary>
    /// Hitung target width×height untuk preset tertentu. skipReason = null bila
    /// sukses; terisi bila tidak perlu resize (mis. sudah lebih kecil dari MaxWidth).
    /// </summary>
    private static bool TryGetTargetSize(
        int srcW,
        int srcH,
        Presets.Definition preset,
        out int targetW,
        out int targetH,
        out string? skipReason)
    {
        targetW = srcW;
        targetH = srcH;
        skipReason = null;

        // Rejects a zero or negative size before srcW is used as a divisor below.
        if (srcW <= 0 || srcH <= 0)
        {
            skipReason = "ukuran tidak valid";
            return false;
        }

        // MaxWidth wins over ScalePercent and only shrinks images. For example, a 4000×3000 image
        // with maxW 1920 gets scale 0.48 and becomes 1920×1440, while a 1600 px wide image is
        // skipped.
        if (preset.MaxWidth is { } maxW)
        {
            if (srcW <= maxW)
            {
                skipReason = $"sudah ≤ {maxW} px ({srcW}px)";
                return false;
            }
            var scale = (double)maxW / srcW;
            targetW = maxW;
            targetH = Math.Max(1, (int)Math.Round(srcH * scale));
            return true;
        }

        if (preset.ScalePercent is { } pct)
        {
            var scale = pct / 100.0;
            // Both sides use the same factor and are clamped to at least 1 px. For example, 25% of
            // a 3×2 image gives 0.75 and 0.5, which Math.Round turns into 1 and 0, so the result
            // is 1×1.
            targetW = Math.Max(1, (int)Math.Round(srcW * scale));
            targetH = Math.Max(1, (int)Math.Round(srcH * scale));
            return true;
        }

        skipReason = "preset tidak valid";
        return false;
    }

    /// <summary>
    /// Unknown extensions fall back to JPEG. Skia encodes PNG, JPEG and WEBP itself; Resize hands
    /// BMP and GIF to System.Drawing.
    /// </summary>
    private static SKEncodedImageFormat ToEncodeFormat(string ext) =>
        ext.ToLowerInvariant() switch
        {
            ".png" => SKEncodedImageFormat.Png,
            ".bmp" => SKEncodedImageFormat.Bmp,
            ".gif" => SKEncodedImageFormat.Gif,
            ".webp" => SKEncodedImageFormat.Webp,
            _ => SKEncodedImageFormat.Jpeg,
        };

    /// <summary>
    /// Picks the first free sibling name. For example, photo.jpg yields photo_resize.jpg, then
    /// photo_resize2.jpg, photo_resize3.jpg and so on while earlier names exist.
    /// </summary>
    private static string NextAvailablePath(string inputPath)
    {
        var dir = Path.GetDirectoryName(inputPath)!;
        var name = Path.GetFileNameWithoutExtension(inputPath);
        var ext = Path.GetExtension(inputPath);
        var candidate = Path.Combine(dir, name + "_resize" + ext);
        // Numbering starts at 2 because the unnumbered _resize name counts as the first.
        var n = 2;
        while (File.Exists(candidate))
        {
            candidate = Path.Combine(dir, $"{name}_resize{n}{ext}");
            n++;
        }
        return candidate;
    }
}
