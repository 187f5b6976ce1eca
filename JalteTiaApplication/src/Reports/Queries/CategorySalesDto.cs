/*
 * Positional record holding one category's quantity sold and revenue for reports.
 */
namespace JalteTia.Application.Reports.Queries;

public record CategorySalesDto(
    string CategoryName,
    decimal QuantitySold,
    decimal Revenue
);
