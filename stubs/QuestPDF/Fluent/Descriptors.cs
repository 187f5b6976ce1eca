// Stand-in replacement for the unserved QuestPDF package (stubs/QuestPDF): only the members
// JalteTia's PdfInvoiceGenerator calls, drawn with PDFsharp.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

/// <summary>Items stacked top to bottom.</summary>
public sealed class ColumnDescriptor
{
    internal ColumnDescriptor(ColumnElement column) => Column = column;
    internal ColumnElement Column { get; }

    public IContainer Item()
    {
        var item = new Container(Column.Page);
        Column.Items.Add(item);
        return item;
    }
}

/// <summary>Items side by side: fixed widths first, the rest shared by weight.</summary>
public sealed class RowDescriptor
{
    internal RowDescriptor(RowElement row) => Row = row;
    internal RowElement Row { get; }

    public IContainer RelativeItem(float size = 1)
    {
        var item = new Container(Row.Page);
        Row.Items.Add(new RowItem(item, null, size));
        return item;
    }

    public IContainer ConstantItem(float size)
    {
        var item = new Container(Row.Page);
        Row.Items.Add(new RowItem(item, size, 0));
        return item;
    }
}

/// <summary>A grid: cells fill the columns left to right, row by row; the header repeats on each page.</summary>
public sealed class TableDescriptor
{
    internal TableDescriptor(TableElement table) => Table = table;
    internal TableElement Table { get; }

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(Table));

    public void Header(Action<TableCellDescriptor> handler) =>
        handler(new TableCellDescriptor(Table, Table.HeaderCells));

    public IContainer Cell()
    {
        var cell = new Container(Table.Page);
        Table.Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement _table;
    internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

    public void RelativeColumn(float size = 1) => _table.Columns.Add(new RowItem(null, null, size));

    public void ConstantColumn(float size) => _table.Columns.Add(new RowItem(null, size, 0));
}

public sealed class TableCellDescriptor
{
    private readonly TableElement _table;
    private readonly List<Container> _cells;

    internal TableCellDescriptor(TableElement table, List<Container> cells)
    {
        _table = table;
        _cells = cells;
    }

    public IContainer Cell()
    {
        var cell = new Container(_table.Page);
        _cells.Add(cell);
        return cell;
    }
}

/// <summary>Styles one text block; each call returns the same descriptor.</summary>
public sealed class TextBlockDescriptor
{
    private readonly TextElement _text;
    internal TextBlockDescriptor(TextElement text) => _text = text;

    public TextBlockDescriptor FontSize(float value)
    {
        _text.Style = _text.Style with { Size = value };
        return this;
    }

    public TextBlockDescriptor FontFamily(string value)
    {
        _text.Style = _text.Style with { Family = value };
        return this;
    }

    public TextBlockDescriptor FontColor(string value)
    {
        _text.Style = _text.Style with { Color = value };
        return this;
    }

    public TextBlockDescriptor Bold()
    {
        _text.Style = _text.Style with { IsBold = true };
        return this;
    }
}
