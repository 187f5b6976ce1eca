/*
 * Immutable result with a fiscal invoice id and total amount, plus a nullable invoice number,
 * journal and verification data.
 */
using JalteTia.Application.Advance.Models;
using MediatR;

namespace JalteTia.Application.Advance.Commands;

public record AddAdvanceRefundResponse(
    int FiscalInvoiceId,
    string? InvoiceNumber,
    string? Journal,
    string? VerificationQRCode,
    string? VerificationUrl,
    decimal TotalAmount);
