/*
 * Immutable records carry invoice results, line items, payments and a license probe outcome; being
 * records, two instances with equal field values compare equal.
 */
namespace JalteTia.Application.Common.Models;

public record SdcInvoiceResponse(
	   string InvoiceNumber,
	   string InvoiceCounter,
	   DateTime SdcDateTime,
	   decimal TotalAmount,
	   string VerificationQRCode,
	   string VerificationUrl,
	   string? Journal,
	   string? SignedBy,
	   string? Signature,
	   List<SdcTaxItem>? TaxItems,
	   string? BusinessName,
	   string? Tin,
	   string? LocationName,
	   string? Address
);

/// <summary>
/// TotalAmount is stored as passed in; nothing here derives it from Quantity and UnitPrice.
/// </summary>
public record SdcLineItem(
	string? Gtin,
	string Name,
	decimal Quantity,
	List<string>? Labels,
	decimal UnitPrice,
	decimal TotalAmount
);

public record SdcPaymentItem(
	decimal Amount,
	string PaymentType
);

public record SdcProLicenseStatus(
	bool IsPro,
	DateTime ProbedAt,
	string? Error
);
