using JalteTia.Domain.Enums;

namespace JalteTia.Application.Common.Models;

/// <summary>
/// One invoice-credit entry inside an advance collection.
/// The InvoiceType distinguishes which side of the credit pool this row
/// sits on; for display purposes the row is the same regardless.
/// </summary>
public record SdcAdvanceCollectionEntry(
    string InvoiceNumber,
    string ReferentDocumentNumber,
    string InvoiceType,
    string TransactionType,
    DateTime SdcDateTime,
    decimal TotalAmount);
