// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): only the members
// JalteTia's PdfInvoiceGenerator calls, drawn with PDFsharp.
using QuestPDF.Infrastructure;

namespace QuestPDF;

/// <summary>Process-wide settings. The licence value is kept only because callers set it.</summary>
public static class Settings
{
    public static LicenseType License { get; set; }
}
