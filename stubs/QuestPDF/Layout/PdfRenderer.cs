// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): page layout and PDF
// output with PDFsharp.
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Fluent;

namespace QuestPDF.Layout;

internal sealed class RenderContext(XGraphics measurer)
{
    private readonly Dictionary<(string, double, bool), XFont> _fonts = new();

    /// <summary>Used for all text measuring, so layout does not depend on the page being drawn.</summary>
    public XGraphics Measurer { get; } = measurer;

    /// <summary>The page being drawn.</summary>
    public XGraphics Graphics { get; set; } = measurer;

    public XFont Font(string family, double size, bool bold)
    {
        if (!_fonts.TryGetValue((family, size, bold), out var font))
        {
            font = new XFont(family, size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular,
                new XPdfFontOptions(PdfFontEncoding.Unicode));
            _fonts[(family, size, bold)] = font;
        }
        return font;
    }

    /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
    public static XColor ParseColor(string hex)
    {
        var value = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        if (hex.TrimStart('#').Length <= 6)
            value |= 0xFF000000;
        return XColor.FromArgb((int)(value >> 24), (int)((value >> 16) & 0xFF), (int)((value >> 8) & 0xFF), (int)(value & 0xFF));
    }
}

internal static class PdfRenderer
{
    static PdfRenderer()
    {
        GlobalFontSettings.FontResolver ??= new StandInFontResolver();
    }

    public static byte[] Render(IReadOnlyList<PageDescriptor> pages)
    {
        using var pdf = new PdfDocument();
        using var measurer = XGraphics.CreateMeasureContext(new XSize(10000, 10000), XGraphicsUnit.Point, XPageDirection.Downwards);
        var ctx = new RenderContext(measurer);

        foreach (var page in pages)
            RenderPageSet(pdf, page, ctx);

        using var stream = new MemoryStream();
        pdf.Save(stream, false);
        return stream.ToArray();
    }

    private static void RenderPageSet(PdfDocument pdf, PageDescriptor page, RenderContext ctx)
    {
        var contentWidth = Math.Max(0, page.PageWidth - page.MarginLeft - page.MarginRight);
        var slices = page.ContentContainer?.Slices(ctx, contentWidth).ToList() ?? [];

        if (page.PageHeight is null)
        {
            // Continuous page: one page as tall as its content.
            var height = slices.Sum(s => s.Height) + page.MarginTop + page.MarginBottom;
            using var gfx = NewPage(pdf, page.PageWidth, Math.Max(height, 1), ctx);
            var y = (double)page.MarginTop;
            foreach (var slice in slices)
            {
                slice.Draw(ctx, page.MarginLeft, y);
                y += slice.Height;
            }
            return;
        }

        var available = page.PageHeight.Value - page.MarginTop - page.MarginBottom;
        XGraphics? current = null;
        double used = 0;
        try
        {
            foreach (var slice in slices)
            {
                if (current is null || (used > 0 && used + slice.Height > available))
                {
                    var continued = current is not null;
                    current?.Dispose();
                    current = NewPage(pdf, page.PageWidth, page.PageHeight.Value, ctx);
                    used = 0;
                    if (continued && slice.Header is { } header)
                    {
                        header.Draw(ctx, page.MarginLeft, page.MarginTop);
                        used = header.Height;
                    }
                }
                slice.Draw(ctx, page.MarginLeft, page.MarginTop + used);
                used += slice.Height;
            }
            current ??= NewPage(pdf, page.PageWidth, page.PageHeight.Value, ctx);
        }
        finally
        {
            current?.Dispose();
        }
    }

    private static XGraphics NewPage(PdfDocument pdf, double width, double height, RenderContext ctx)
    {
        var pdfPage = pdf.AddPage();
        pdfPage.Width = XUnit.FromPoint(width);
        pdfPage.Height = XUnit.FromPoint(height);
        var gfx = XGraphics.FromPdfPage(pdfPage);
        ctx.Graphics = gfx;
        return gfx;
    }
}
