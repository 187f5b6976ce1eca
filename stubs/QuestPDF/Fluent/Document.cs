// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): only the members
// JalteTia's PdfInvoiceGenerator calls, drawn with PDFsharp.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

/// <summary>A document of one or more page sets, rendered to PDF by <see cref="GeneratePdf"/>.</summary>
public sealed class Document
{
    private readonly List<PageDescriptor> _pages = new();

    private Document()
    {
    }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(new DocumentContainer(document._pages));
        return document;
    }

    /// <summary>Lays out and draws every page; returns the PDF file's bytes.</summary>
    public byte[] GeneratePdf() => PdfRenderer.Render(_pages);

    private sealed class DocumentContainer(List<PageDescriptor> pages) : IDocumentContainer
    {
        public IDocumentContainer Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            pages.Add(page);
            return this;
        }
    }
}

/// <summary>
/// One page set: its size (fixed, or a fixed width whose height grows with the content), margins,
/// default text style and content. Content that does not fit a fixed page flows onto new pages.
/// </summary>
public sealed class PageDescriptor
{
    internal float PageWidth { get; private set; } = PageSizes_A4.Width;
    /// <summary>Null for a continuous page.</summary>
    internal float? PageHeight { get; private set; } = PageSizes_A4.Height;
    internal float MarginLeft { get; private set; }
    internal float MarginRight { get; private set; }
    internal float MarginTop { get; private set; }
    internal float MarginBottom { get; private set; }
    internal TextStyle DefaultStyle { get; private set; } = TextStyle.Default;
    internal Container? ContentContainer { get; private set; }

    private static PageSize PageSizes_A4 => Helpers.PageSizes.A4;

    public void Size(PageSize size)
    {
        PageWidth = size.Width;
        PageHeight = size.Height;
    }

    public void ContinuousSize(float width, Unit unit = Unit.Point)
    {
        PageWidth = width.ToPoints(unit);
        PageHeight = null;
    }

    public void Margin(float value, Unit unit = Unit.Point)
    {
        MarginHorizontal(value, unit);
        MarginVertical(value, unit);
    }

    public void MarginHorizontal(float value, Unit unit = Unit.Point)
    {
        MarginLeft = MarginRight = value.ToPoints(unit);
    }

    public void MarginVertical(float value, Unit unit = Unit.Point)
    {
        MarginTop = MarginBottom = value.ToPoints(unit);
    }

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler)
    {
        DefaultStyle = handler(TextStyle.Default);
    }

    public IContainer Content()
    {
        ContentContainer = new Container(this);
        return ContentContainer;
    }
}
