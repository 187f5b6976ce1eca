namespace JalteTia.Application.Common.Models;

/// <summary>
/// Application-layer DTO for the advance-invoice recap shape:
/// the anchor invoice, its activity window, the aggregated advance
/// sales and refunds, the final amount and whether the chain is closed.
/// </summary>
public record SdcAdvanceRecap(
    string AnchorInvoiceNumber,
    DateTime FirstActivityAt,
    DateTime LastActivityAt,
    decimal TotalAdvanceSales,
    decimal TotalAdvanceRefunds,
    decimal FinalAmount,
    bool IsClosed);
