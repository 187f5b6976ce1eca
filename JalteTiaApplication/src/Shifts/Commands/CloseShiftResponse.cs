/*
 * Carries the figures reported when a shift closes: cash reconciliation amounts, sales and refund
 * totals, document counts and sales per payment type.
 */
namespace JalteTia.Application.Shifts.Commands;

/// <summary>
/// Record equality compares SalesByPaymentType by list reference, not by its contents.
/// </summary>
public record CloseShiftResponse(
    decimal OpeningFloat,
    decimal CashSales,
    decimal CashRefunds,
    decimal CashIn,
    decimal CashOut,
    decimal ExpectedCash,
    decimal CountedCash,
    decimal Discrepancy,
    decimal TotalSales,
    decimal TotalRefunds,
    int InvoiceCount,
    int RefundCount,
    int CancelCount,
    int CopyCount,
    int TrainingCount,
    List<PaymentTypeSummary> SalesByPaymentType);
