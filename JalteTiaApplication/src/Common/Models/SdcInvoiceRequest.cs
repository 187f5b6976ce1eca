using JalteTia.Domain.Enums;

namespace JalteTia.Application.Common.Models;

/// <summary>
/// Top-level invoice request body — matches the OpenAPI InvoiceRequest schema exactly.
/// Field names use PascalCase as required by the SDC API (System.Text.Json serialises record properties as-is).
/// </summary>
public record SdcInvoiceRequest(
    DateTime DateAndTimeOfIssue,
    string Cashier,
    string? BuyerId,
    string? BuyerCostCenterId,
    string InvoiceType,
    string TransactionType,
    List<SdcPaymentItem> Payment,
    List<SdcLineItem> Items,
    string? ReferentDocumentNumber = null,
    DateTime? ReferentDocumentDT = null);
