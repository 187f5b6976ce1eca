/*
 * Describes the result of cancelling an invoice for the caller.
 */
using MediatR;
using JalteTia.Domain.Entities;
using JalteTia.Application.Common.Interfaces;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Serialization;

namespace JalteTia.Application.Fiscalization.Commands;

/// <summary>
/// Only Success is required; the other fields default to null.
/// </summary>
public record CancelInvoiceResponse(
    bool Success,
    string? InvoiceNumber = null,
    string? Journal = null,
    string? ErrorMessage = null
);
