// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): the small layout
// engine behind the fluent calls (columns, rows, tables, text, lines, images), drawn with PDFsharp.
using PdfSharp.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout;

/// <summary>A piece of content that can be placed on one page as a whole.</summary>
/// <param name="Height">Height it takes, in points.</param>
/// <param name="Draw">Draws it with its top-left corner at (x, y).</param>
internal sealed record Slice(double Height, Action<RenderContext, double, double> Draw)
{
    /// <summary>For a table row: the table's header, drawn first when the row opens a new page.</summary>
    public Slice? Header { get; init; }

    public Slice Shift(double dx, double top, double bottom) =>
        new(Height + top + bottom, (ctx, x, y) => Draw(ctx, x + dx, y + top))
        {
            Header = Header?.Shift(dx, 0, 0),
        };
}

internal abstract class Element
{
    /// <summary>The width it wants (at most <paramref name="width"/>) and the height it needs.</summary>
    public abstract XSize Measure(RenderContext ctx, double width);

    public abstract void Draw(RenderContext ctx, XRect box);

    /// <summary>Pieces a page break may fall between. Most elements are one piece.</summary>
    public virtual IEnumerable<Slice> Slices(RenderContext ctx, double width)
    {
        var height = Measure(ctx, width).Height;
        yield return new Slice(height, (c, x, y) => Draw(c, new XRect(x, y, width, height)));
    }
}

/// <summary>A slot for one child; empty, it takes no space.</summary>
internal sealed class Container(PageDescriptor page) : Element, IContainer
{
    public PageDescriptor Page { get; } = page;
    public Element? Child { get; private set; }

    public T Set<T>(T element) where T : Element
    {
        if (Child is not null)
            throw new InvalidOperationException("A container holds one element; use Column or Row for more.");
        Child = element;
        return element;
    }

    public override XSize Measure(RenderContext ctx, double width) =>
        Child?.Measure(ctx, width) ?? new XSize(0, 0);

    public override void Draw(RenderContext ctx, XRect box) => Child?.Draw(ctx, box);

    public override IEnumerable<Slice> Slices(RenderContext ctx, double width) =>
        Child?.Slices(ctx, width) ?? [];
}

internal sealed class ColumnElement(PageDescriptor page) : Element
{
    public PageDescriptor Page { get; } = page;
    public List<Container> Items { get; } = new();

    public override XSize Measure(RenderContext ctx, double width)
    {
        double w = 0, h = 0;
        foreach (var item in Items)
        {
            var size = item.Measure(ctx, width);
            w = Math.Max(w, size.Width);
            h += size.Height;
        }
        return new XSize(w, h);
    }

    public override void Draw(RenderContext ctx, XRect box)
    {
        var y = box.Y;
        foreach (var item in Items)
        {
            var h = item.Measure(ctx, box.Width).Height;
            item.Draw(ctx, new XRect(box.X, y, box.Width, h));
            y += h;
        }
    }

    public override IEnumerable<Slice> Slices(RenderContext ctx, double width) =>
        Items.SelectMany(item => item.Slices(ctx, width));
}

/// <summary>One row item or table column: a fixed width, or a share of what the fixed ones leave.</summary>
internal sealed record RowItem(Container? Content, float? Constant, float Relative);

internal static class Widths
{
    public static double[] Split(IReadOnlyList<RowItem> items, double width)
    {
        var fixedSum = items.Sum(i => i.Constant ?? 0);
        var relativeSum = items.Where(i => i.Constant is null).Sum(i => i.Relative);
        var rest = Math.Max(0, width - fixedSum);
        return items
            .Select(i => i.Constant is { } c ? c : relativeSum > 0 ? rest * i.Relative / relativeSum : 0)
            .ToArray();
    }
}

internal sealed class RowElement(PageDescriptor page) : Element
{
    public PageDescriptor Page { get; } = page;
    public List<RowItem> Items { get; } = new();

    public override XSize Measure(RenderContext ctx, double width)
    {
        var widths = Widths.Split(Items, width);
        var h = Items.Select((item, i) => item.Content!.Measure(ctx, widths[i]).Height).DefaultIfEmpty(0).Max();
        return new XSize(width, h);
    }

    public override void Draw(RenderContext ctx, XRect box)
    {
        var widths = Widths.Split(Items, box.Width);
        var x = box.X;
        for (var i = 0; i < Items.Count; i++)
        {
            Items[i].Content!.Draw(ctx, new XRect(x, box.Y, widths[i], box.Height));
            x += widths[i];
        }
    }
}

internal sealed class TableElement(PageDescriptor page) : Element
{
    public PageDescriptor Page { get; } = page;
    public List<RowItem> Columns { get; } = new();
    public List<Container> HeaderCells { get; } = new();
    public List<Container> Cells { get; } = new();

    private IEnumerable<List<Container>> RowsOf(List<Container> cells) =>
        cells.Chunk(Math.Max(1, Columns.Count)).Select(r => r.ToList());

    private static double RowHeight(RenderContext ctx, List<Container> row, double[] widths) =>
        row.Select((cell, i) => cell.Measure(ctx, widths[i]).Height).DefaultIfEmpty(0).Max();

    private static void DrawRow(RenderContext ctx, List<Container> row, double[] widths, double x, double y, double height)
    {
        for (var i = 0; i < row.Count; i++)
        {
            row[i].Draw(ctx, new XRect(x, y, widths[i], height));
            x += widths[i];
        }
    }

    public override XSize Measure(RenderContext ctx, double width) =>
        new(width, Slices(ctx, width).Sum(s => s.Height));

    public override void Draw(RenderContext ctx, XRect box)
    {
        var y = box.Y;
        foreach (var slice in Slices(ctx, box.Width))
        {
            slice.Draw(ctx, box.X, y);
            y += slice.Height;
        }
    }

    public override IEnumerable<Slice> Slices(RenderContext ctx, double width)
    {
        var widths = Widths.Split(Columns, width);
        Slice? header = null;
        foreach (var row in RowsOf(HeaderCells))
        {
            var h = RowHeight(ctx, row, widths);
            header = new Slice(h, (c, x, y) => DrawRow(c, row, widths, x, y, h));
            yield return header;
        }
        foreach (var row in RowsOf(Cells))
        {
            var h = RowHeight(ctx, row, widths);
            yield return new Slice(h, (c, x, y) => DrawRow(c, row, widths, x, y, h)) { Header = header };
        }
    }
}

internal sealed class PaddingElement(Container inner, double left, double top, double right, double bottom) : Element
{
    public override XSize Measure(RenderContext ctx, double width)
    {
        var size = inner.Measure(ctx, Math.Max(0, width - left - right));
        return new XSize(Math.Min(width, size.Width + left + right), size.Height + top + bottom);
    }

    public override void Draw(RenderContext ctx, XRect box) =>
        inner.Draw(ctx, new XRect(box.X + left, box.Y + top,
            Math.Max(0, box.Width - left - right), Math.Max(0, box.Height - top - bottom)));

    public override IEnumerable<Slice> Slices(RenderContext ctx, double width)
    {
        var slices = inner.Slices(ctx, Math.Max(0, width - left - right)).ToList();
        if (slices.Count == 0)
        {
            yield return new Slice(top + bottom, (_, _, _) => { });
            yield break;
        }
        for (var i = 0; i < slices.Count; i++)
            yield return slices[i].Shift(left, i == 0 ? top : 0, i == slices.Count - 1 ? bottom : 0);
    }
}

/// <summary>Places the child at its wanted width: 0 = left, 0.5 = centre, 1 = right.</summary>
internal sealed class AlignElement(Container inner, double horizontal) : Element
{
    public override XSize Measure(RenderContext ctx, double width) =>
        new(width, inner.Measure(ctx, width).Height);

    public override void Draw(RenderContext ctx, XRect box)
    {
        var size = inner.Measure(ctx, box.Width);
        var x = box.X + (box.Width - size.Width) * horizontal;
        inner.Draw(ctx, new XRect(x, box.Y, size.Width, box.Height));
    }
}

internal sealed class SizeElement(Container inner, double? width, double? height) : Element
{
    public override XSize Measure(RenderContext ctx, double available)
    {
        var w = width is { } fixedWidth ? Math.Min(fixedWidth, available) : available;
        var size = inner.Measure(ctx, w);
        return new XSize(width is null ? size.Width : w, height ?? size.Height);
    }

    public override void Draw(RenderContext ctx, XRect box)
    {
        var w = width is { } fixedWidth ? Math.Min(fixedWidth, box.Width) : box.Width;
        inner.Draw(ctx, new XRect(box.X, box.Y, w, height ?? box.Height));
    }
}

internal sealed class BorderBottomElement(Container inner, double thickness) : Element
{
    public override XSize Measure(RenderContext ctx, double width) => inner.Measure(ctx, width);

    public override void Draw(RenderContext ctx, XRect box)
    {
        inner.Draw(ctx, box);
        var y = box.Bottom - thickness / 2;
        ctx.Graphics.DrawLine(new XPen(XColors.Black, thickness), box.Left, y, box.Right, y);
    }
}

internal sealed class LineElement(double thickness) : Element
{
    public override XSize Measure(RenderContext ctx, double width) => new(width, thickness);

    public override void Draw(RenderContext ctx, XRect box)
    {
        var y = box.Y + thickness / 2;
        ctx.Graphics.DrawLine(new XPen(XColors.Black, thickness), box.Left, y, box.Right, y);
    }
}

internal sealed class TextElement(PageDescriptor page, string text) : Element
{
    private static readonly TextStyle BaseStyle = new()
    {
        Size = 12,
        Family = "Arial",
        IsBold = false,
        Color = "#000000",
    };

    public TextStyle Style { get; set; } = new();

    private (XFont Font, XBrush Brush, double LineHeight) Resolve(RenderContext ctx)
    {
        var style = Style.Over(page.DefaultStyle).Over(BaseStyle);
        var font = ctx.Font(style.Family!, style.Size!.Value, style.IsBold == true);
        return (font, new XSolidBrush(RenderContext.ParseColor(style.Color!)), font.GetHeight());
    }

    public override XSize Measure(RenderContext ctx, double width)
    {
        var (font, _, lineHeight) = Resolve(ctx);
        var lines = Wrap(ctx, font, width);
        var widest = lines.Select(l => ctx.Measurer.MeasureString(l, font).Width).DefaultIfEmpty(0).Max();
        return new XSize(Math.Min(width, widest), lines.Count * lineHeight);
    }

    public override void Draw(RenderContext ctx, XRect box)
    {
        var (font, brush, lineHeight) = Resolve(ctx);
        var y = box.Y;
        foreach (var line in Wrap(ctx, font, box.Width))
        {
            if (line.Length > 0)
                ctx.Graphics.DrawString(line, font, brush, new XRect(box.X, y, box.Width, lineHeight), XStringFormats.TopLeft);
            y += lineHeight;
        }
    }

    /// <summary>Splits at line breaks, then breaks lines too wide at the last space that fits (or mid-word).</summary>
    private List<string> Wrap(RenderContext ctx, XFont font, double width)
    {
        bool Fits(string s) => ctx.Measurer.MeasureString(s, font).Width <= width + 0.01;

        var lines = new List<string>();
        foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
        {
            var rest = paragraph.TrimEnd('\r');
            while (rest.Length > 0 && !Fits(rest))
            {
                // Longest prefix that fits (at least one character).
                int lo = 1, hi = rest.Length - 1;
                while (lo < hi)
                {
                    var mid = (lo + hi + 1) / 2;
                    if (Fits(rest[..mid])) lo = mid; else hi = mid - 1;
                }
                var cut = lo;
                var space = rest.LastIndexOf(' ', Math.Min(cut, rest.Length - 1));
                if (space > 0 && rest[..space].Trim().Length > 0)
                    cut = space;
                lines.Add(rest[..cut].TrimEnd());
                rest = rest[cut..].TrimStart(' ');
            }
            lines.Add(rest);
        }
        return lines;
    }
}

/// <summary>A raster image (decoded with SkiaSharp, embedded as PNG), fitted to its box.</summary>
internal sealed class ImageElement : Element
{
    private readonly XImage _image;

    public ImageElement(byte[] data)
    {
        using var bitmap = SKBitmap.Decode(data)
            ?? throw new ArgumentException("The image data is not in a known image format.", nameof(data));
        using var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
        _image = XImage.FromStream(new MemoryStream(png.ToArray()));
        _image.Interpolate = false;
    }

    public override XSize Measure(RenderContext ctx, double width) =>
        new(width, width * _image.PixelHeight / Math.Max(1, _image.PixelWidth));

    public override void Draw(RenderContext ctx, XRect box)
    {
        var scale = Math.Min(box.Width / _image.PixelWidth, box.Height / _image.PixelHeight);
        var w = _image.PixelWidth * scale;
        var h = _image.PixelHeight * scale;
        ctx.Graphics.DrawImage(_image, box.X + (box.Width - w) / 2, box.Y + (box.Height - h) / 2, w, h);
    }
}
