/*
 * Bundles the data for fiscalizing a sale into a MediatR request answered with a
 * FiscalizeSaleResponse.
 */
using MediatR;
using JalteTia.Domain.Entities;
using System.Net.Http.Json;
using System.Text.Json;
using System.Security.Cryptography;
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Fiscalization.Commands;

/// <summary>
/// ShiftId and CustomerId may be omitted and then stay null.
/// </summary>
public record FiscalizeSaleCommand(
    int CashierId,
    string CashierName,
    string BuyerId,
    List<PaymentEntry> Payments,
    bool IsTrainingMode,
    int? ShiftId = null,
    int? CustomerId = null
) : IRequest<FiscalizeSaleResponse>;
