/*
 * Turns CSV text into product rows, treating the first line as a header and mapping columns by
 * position: name, barcode, PLU, price, tax label, unit, category and subcategory. Values stay
 * strings and are not converted here.
 */
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Infrastructure.Services;

public class CsvProductParser : ICsvProductParser
{
    public List<CsvProductRow> Parse(string csvContent)
    {
        if (string.IsNullOrWhiteSpace(csvContent))
            return [];

        var rows = new List<CsvProductRow>();
        // Splitting on both CR and LF and dropping empty entries treats CRLF, LF and blank lines
        // alike. For "a\r\n\r\nb" the pieces are "a" and "b".
        var lines = csvContent.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);

        for (var i = 1; i < lines.Length; i++) // Skip header
        {
            var fields = ParseLine(lines[i]);
            if (fields.Count < 1) continue;

            rows.Add(new CsvProductRow(
                Name: GetField(fields, 0),
                Barcode: GetField(fields, 1),
                Plu: GetField(fields, 2),
                Price: GetField(fields, 3),
                TaxLabel: GetField(fields, 4),
                Unit: GetField(fields, 5),
                CategoryName: GetField(fields, 6),
                Subcategory: GetField(fields, 7)));
        }

        return rows;
    }

    private static string GetField(List<string> fields, int index)
    {
        // Rows shorter than eight columns get empty strings for the missing fields, and extra
        // columns are ignored.
        return index < fields.Count ? fields[index].Trim() : string.Empty;
    }

    private static List<string> ParseLine(string line)
    {
        var fields = new List<string>();
        var inQuotes = false;
        var start = 0;

        for (var i = 0; i < line.Length; i++)
        {
            // A quote flips the quoted state, so a doubled quote inside a quoted field flips it
            // twice and leaves it unchanged. Commas split fields only outside quotes, so
            // "\"a,b\",c" gives "a,b" and "c".
            if (line[i] == '"')
            {
                inQuotes = !inQuotes;
            }
            else if (line[i] == ',' && !inQuotes)
            {
                fields.Add(StripQuotes(line[start..i]));
                start = i + 1;
            }
        }

        fields.Add(StripQuotes(line[start..]));
        return fields;
    }

    private static string StripQuotes(string value)
    {
        var trimmed = value.Trim();
        // Only a value wrapped in quotes loses them and has its doubled quotes collapsed, so
        // "\"say \"\"hi\"\"\"" becomes say "hi".
        if (trimmed.Length >= 2 && trimmed[0] == '"' && trimmed[^1] == '"')
            return trimmed[1..^1].Replace("\"\"", "\"");
        return trimmed;
    }
}
