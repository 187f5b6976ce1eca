/*
 * Builds CSV text for product rows with a fixed header and the same column order the parser reads.
 * Every line, including the header, ends with LF.
 */
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Infrastructure.Services;

public class CsvProductWriter : ICsvProductWriter
{
    private const string Header = "Name,Barcode,Plu,Price,TaxLabel,Unit,Category,Subcategory";

    public string Write(IEnumerable<CsvProductRow> rows)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(Header);
        sb.Append('\n');

        foreach (var row in rows)
        {
            sb.Append(EscapeField(row.Name));
            sb.Append(',');
            sb.Append(EscapeField(row.Barcode));
            sb.Append(',');
            sb.Append(EscapeField(row.Plu));
            sb.Append(',');
            sb.Append(EscapeField(row.Price));
            sb.Append(',');
            sb.Append(EscapeField(row.TaxLabel));
            sb.Append(',');
            sb.Append(EscapeField(row.Unit));
            sb.Append(',');
            sb.Append(EscapeField(row.CategoryName));
            sb.Append(',');
            sb.Append(EscapeField(row.Subcategory));
            sb.Append('\n');
        }

        return sb.ToString();
    }

    private static string EscapeField(string value)
    {
        // Null and empty both become an empty field, which the parser reads back as an empty
        // string.
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // Fields without a comma, quote, CR or LF are written bare. Any other field is quoted with
        // its inner quotes doubled, so a"b becomes "a""b".
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n') && !value.Contains('\r'))
            return value;

        var escaped = value.Replace("\"", "\"\"");
        return "\"" + escaped + "\"";
    }
}
