/*
 * Immutable result of finalizing an advance collection: the fiscal invoice's identifiers and
 * verification data, plus the final and residual amounts.
 */
using MediatR;
namespace JalteTia.Application.Advance.Commands;

public record FinalizeAdvanceCollectionResponse(
    int FiscalInvoiceId,
    string InvoiceNumber,
    string Journal,
    string? VerificationQRCode,
    string VerificationUrl,
    decimal FinalAmount,
    decimal Residual);
