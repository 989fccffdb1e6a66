/*
 * Holds the fixed resize presets and the picture extensions the tool accepts. Each shown
 * Definition sets either a maximum width in pixels or a percentage of the original, with the other
 * field null. Find looks up a preset by its id.
 */
namespace ResizePicture.Shared;

public static class Presets
{
    public sealed record Definition(
        string Id,
        string Title,
        int? MaxWidth,
        double? ScalePercent
    );

    /// <summary>
    /// The entries are lowercase with a leading dot, the form Path.GetExtension returns, and
    /// IsImage compares them case-insensitively, so ".JPG" matches.
    /// </summary>
    public static readonly string[] ImageExtensions =
    [
        ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp",
    ];

    // Whether the given file path is a picture this tool can resize.
    public static bool IsImage(string path) =>
        ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);

    public static readonly Definition[] All =
    [
        new(
            "w1920",
            "Lebar maks 1920 px",
            MaxWidth: 1920,
            ScalePercent: null
        ),
        new(
            "w1280",
            "Lebar maks 1280 px",
            MaxWidth: 1280,
            ScalePercent: null
        ),
        new(
            "w1080",
            "Lebar maks 1080 px",
            MaxWidth: 1080,
            ScalePercent: null
        ),
        new(
            "w800",
            "Lebar maks 800 px",
            MaxWidth: 800,
            ScalePercent: null
        ),
        new(
            "w640",
            "Lebar maks 640 px",
            MaxWidth: 640,
            ScalePercent: null
        ),
        new(
            "p50",
            "50% dari asli",
            MaxWidth: null,
            ScalePercent: 50
        ),
        new(
            "p25",
            "25% dari asli",
            MaxWidth: null,
            ScalePercent: 25
        ),
    ];

    /// <summary>
    /// The id comparison is ordinal and case-sensitive. An unknown id, including "custom", which is
    /// not listed here, returns null.
    /// </summary>
    public static Definition? Find(string id) =>
        Array.Find(All, p => p.Id == id);
}
