/*
 * Defines the immutable result of fiscalizing a test invoice, with invoice identifiers, total,
 * verification data and journal text.
 */
using MediatR;
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Domain.Exceptions;
using JalteTia.Domain.Interfaces;
using JalteTia.Domain.ValueObjects;

namespace JalteTia.Application.Sdc.Commands;

/// <summary>
/// ErrorMessage defaults to null, so results that succeed can leave it out.
/// </summary>
public record FiscalizeTestInvoiceResponse(
    bool Success,
    bool WasIdempotentReplay,
    string? InvoiceNumber,
    string? InvoiceCounter,
    decimal TotalAmount,
    string? VerificationUrl,
    string? VerificationQRCode,
    string? Journal,
    string? ErrorMessage = null);
