// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): only the members
// JalteTia's PdfInvoiceGenerator calls, drawn with PDFsharp.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public static class PageSizes
{
    /// <summary>210 × 297 mm.</summary>
    public static PageSize A4 { get; } = new(210f * 72f / 25.4f, 297f * 72f / 25.4f);
}

/// <summary>Colours as "#RRGGBB" strings (Material palette values).</summary>
public static class Colors
{
    public static class Grey
    {
        public const string Darken1 = "#757575";
    }

    public static class Red
    {
        public const string Medium = "#F44336";
    }
}
