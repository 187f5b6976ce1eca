using JalteTia.Domain.Enums;

namespace JalteTia.Domain.Entities;

public class FiscalInvoice
{
    public int Id { get; set; }
    public Guid RequestId { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? InvoiceCounter { get; set; }
    public InvoiceType InvoiceType { get; set; }
    public TransactionType TransactionType { get; set; }
    public InvoiceStatus Status { get; set; }
    public decimal TotalAmount { get; set; }
    public DateTime? SdcDateTime { get; set; }
    public string VerificationUrl { get; set; } = string.Empty;
    public string VerificationQRCode { get; set; } = string.Empty;
    public string? Journal { get; set; }
    public string? BuyerId { get; set; }
    public string? BuyerName { get; set; }
    public int? CustomerId { get; set; }
    public int CashierId { get; set; }
    public string CashierName { get; set; } = string.Empty;
    public string? SignedBy { get; set; }
    public string? Signature { get; set; }
    public string PaymentSummary { get; set; } = string.Empty;
    public string? ReferentDocumentNumber { get; set; }
    public string? OriginalInvoiceNumber { get; set; }
    public int OriginalInvoiceType { get; set; }
    public int? SaleId { get; set; }
    public int? OrderId { get; set; }
    public int? StayId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? SyncedAt { get; set; }

    // Fields read by report and advance handlers written for other fiscal regimes.
    public bool RequiresFBR { get; set; }
    public string? FBRInvoiceNumber { get; set; }
    public string? FractureNumber { get; set; }
    public bool IsTotalPaid { get; set; }
    public decimal AmountWithoutVat { get; set; }
    public decimal? VatAmount { get; set; }
    public decimal TotalGrossAmount { get; set; }
    public decimal TotalItbis { get; set; }
    public decimal TotalAmountDZD { get; set; }
    public decimal HTAmountExchangeCurrency { get; set; }
    public decimal TVAmountExchangeCurrency { get; set; }
}
