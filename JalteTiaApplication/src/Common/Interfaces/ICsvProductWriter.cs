/*
 * Serializes a sequence of product rows into one CSV text string.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface ICsvProductWriter
{
    string Write(IEnumerable<CsvProductRow> rows);
}
