// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): finds TrueType files
// for PDFsharp, which has no font lookup of its own off Windows.
using PdfSharp.Fonts;

namespace QuestPDF.Layout;

/// <summary>
/// Maps monospaced families ("Courier New", "... Mono") to Courier New, Liberation Mono or DejaVu
/// Sans Mono, and every other family to Arial, Liberation Sans or DejaVu Sans: the first of each
/// list found in the Windows, Linux or macOS font folders. Bold is simulated when a family has no
/// bold file.
/// </summary>
internal sealed class StandInFontResolver : IFontResolver
{
    private static readonly string[] Folders =
    [
        Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
        "/usr/share/fonts/truetype/msttcorefonts",
        "/usr/share/fonts/truetype/liberation",
        "/usr/share/fonts/truetype/liberation2",
        "/usr/share/fonts/truetype/dejavu",
        "/usr/share/fonts/TTF",
        "/System/Library/Fonts/Supplemental",
        "/Library/Fonts",
    ];

    private static readonly (string Regular, string Bold)[] MonoFiles =
    [
        ("cour.ttf", "courbd.ttf"),
        ("Courier_New.ttf", "Courier_New_Bold.ttf"),
        ("Courier New.ttf", "Courier New Bold.ttf"),
        ("LiberationMono-Regular.ttf", "LiberationMono-Bold.ttf"),
        ("DejaVuSansMono.ttf", "DejaVuSansMono-Bold.ttf"),
    ];

    private static readonly (string Regular, string Bold)[] SansFiles =
    [
        ("arial.ttf", "arialbd.ttf"),
        ("Arial.ttf", "Arial_Bold.ttf"),
        ("Arial.ttf", "Arial Bold.ttf"),
        ("LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf"),
        ("DejaVuSans.ttf", "DejaVuSans-Bold.ttf"),
    ];

    private readonly Dictionary<string, byte[]> _cache = new();

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        var mono = familyName.Contains("Courier", StringComparison.OrdinalIgnoreCase)
                   || familyName.Contains("Mono", StringComparison.OrdinalIgnoreCase);
        var (regular, boldFile) = Find(mono ? MonoFiles : SansFiles);
        if (bold && boldFile is not null)
            return new FontResolverInfo(boldFile);
        return new FontResolverInfo(regular, bold, italic);
    }

    /// <summary>The face name is the font file's path.</summary>
    public byte[]? GetFont(string faceName)
    {
        lock (_cache)
        {
            if (!_cache.TryGetValue(faceName, out var bytes))
                _cache[faceName] = bytes = File.ReadAllBytes(faceName);
            return bytes;
        }
    }

    private static (string Regular, string? Bold) Find((string Regular, string Bold)[] candidates)
    {
        foreach (var (regular, bold) in candidates)
        foreach (var folder in Folders.Where(f => f.Length > 0))
        {
            var regularPath = Path.Combine(folder, regular);
            if (!File.Exists(regularPath))
                continue;
            var boldPath = Path.Combine(folder, bold);
            return (regularPath, File.Exists(boldPath) ? boldPath : null);
        }

        // Last resort: any TrueType file in the font folders.
        var any = Folders.Where(Directory.Exists)
            .SelectMany(f => Directory.EnumerateFiles(f, "*.ttf", SearchOption.AllDirectories))
            .FirstOrDefault()
            ?? throw new InvalidOperationException("No TrueType font was found for the PDF.");
        return (any, null);
    }
}
