/*
 * Parses whole CSV text into a list of product row objects.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface ICsvProductParser
{
    List<CsvProductRow> Parse(string csvContent);
}
