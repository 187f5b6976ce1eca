// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): only the members
// JalteTia's PdfInvoiceGenerator calls, drawn with PDFsharp.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

/// <summary>
/// Each call puts one element into the container. Wrappers (padding, alignment, size, border)
/// return the inner container to chain on.
/// </summary>
public static class ContainerExtensions
{
    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var slot = Slot(container);
        handler(new ColumnDescriptor(slot.Set(new ColumnElement(slot.Page))));
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var slot = Slot(container);
        handler(new RowDescriptor(slot.Set(new RowElement(slot.Page))));
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var slot = Slot(container);
        handler(new TableDescriptor(slot.Set(new TableElement(slot.Page))));
    }

    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var slot = Slot(container);
        return new TextBlockDescriptor(slot.Set(new TextElement(slot.Page, text ?? string.Empty)));
    }

    /// <summary>A GIF, PNG, JPEG, BMP or WebP image, scaled to the space keeping its aspect ratio.</summary>
    public static void Image(this IContainer container, byte[] imageData) =>
        Slot(container).Set(new ImageElement(imageData));

    public static void LineHorizontal(this IContainer container, float thickness) =>
        Slot(container).Set(new LineElement(thickness));

    public static IContainer Padding(this IContainer container, float value) =>
        Wrap(container, inner => new PaddingElement(inner, value, value, value, value));

    public static IContainer PaddingTop(this IContainer container, float value) =>
        Wrap(container, inner => new PaddingElement(inner, 0, value, 0, 0));

    public static IContainer AlignRight(this IContainer container) =>
        Wrap(container, inner => new AlignElement(inner, 1));

    public static IContainer AlignCenter(this IContainer container) =>
        Wrap(container, inner => new AlignElement(inner, 0.5));

    public static IContainer Width(this IContainer container, float value) =>
        Wrap(container, inner => new SizeElement(inner, value, null));

    /// <summary>At most this wide; narrower when the space is narrower.</summary>
    public static IContainer MaxWidth(this IContainer container, float value) =>
        Wrap(container, inner => new SizeElement(inner, value, null));

    public static IContainer Height(this IContainer container, float value) =>
        Wrap(container, inner => new SizeElement(inner, null, value));

    public static IContainer BorderBottom(this IContainer container, float value) =>
        Wrap(container, inner => new BorderBottomElement(inner, value));

    private static Container Slot(IContainer container) => (Container)container;

    private static IContainer Wrap(IContainer container, Func<Container, Element> create)
    {
        var slot = Slot(container);
        var inner = new Container(slot.Page);
        slot.Set(create(inner));
        return inner;
    }
}
