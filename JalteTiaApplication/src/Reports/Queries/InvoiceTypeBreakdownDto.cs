using JalteTia.Domain.Enums;

namespace JalteTia.Application.Reports.Queries;

/// <summary>
/// One row per invoice type and transaction type pair, with its count and total amount.
/// </summary>
public record InvoiceTypeBreakdownDto(
    InvoiceType InvoiceType,
    TransactionType TransactionType,
    int Count,
    decimal TotalAmount
);
