// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): only the members
// JalteTia's PdfInvoiceGenerator calls, drawn with PDFsharp.
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Community,
}

public enum Unit
{
    Point,
    Millimetre,
}

internal static class UnitExtensions
{
    internal static float ToPoints(this float value, Unit unit) =>
        unit == Unit.Millimetre ? value * 72f / 25.4f : value;
}

/// <summary>Page size in points.</summary>
public sealed record PageSize(float Width, float Height);

/// <summary>A slot that takes exactly one child element.</summary>
public interface IContainer
{
}

public interface IDocumentContainer
{
    IDocumentContainer Page(Action<PageDescriptor> handler);
}

/// <summary>Text style; each method returns a changed copy.</summary>
public sealed record TextStyle
{
    internal float? Size { get; init; }
    internal string? Family { get; init; }
    internal bool? IsBold { get; init; }
    internal string? Color { get; init; }

    public static TextStyle Default { get; } = new();

    public TextStyle FontSize(float value) => this with { Size = value };
    public TextStyle FontFamily(string value) => this with { Family = value };

    /// <summary>Values set here win; unset ones come from <paramref name="parent"/>.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Size = Size ?? parent.Size,
        Family = Family ?? parent.Family,
        IsBold = IsBold ?? parent.IsBold,
        Color = Color ?? parent.Color,
    };
}
