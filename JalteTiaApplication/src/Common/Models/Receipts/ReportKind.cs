/*
 * Kinds of printed report; Overview is zero, so it is the default value.
 */
namespace JalteTia.Application.Common.Models.Receipts;

public enum ReportKind
{
    Overview,
    Product,
    Category,
    DailySummary,
}
