/*
 * Declares the MediatR request that sets a stay's nullable rate override, with a reason and the
 * operator and manager cashier identities, plus its response.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Hotel.Orders.Commands;
using JalteTia.Domain.Common.ValueObjects;
using JalteTia.Domain.Hotel.AuditLog;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace JalteTia.Application.Hotel.Stays.Commands;

/// <summary>
/// RateOverride may be null, but NightlyRate always carries a value.
/// </summary>
public record UpdateStayRateOverrideResponse(int StayId, decimal? RateOverride, decimal NightlyRate);

public record UpdateStayRateOverrideCommand(
    int StayId,
    decimal? RateOverride,
    string Reason,
    int OperatorCashierId,
    int ManagerCashierId,
    string ManagerName
) : IRequest<UpdateStayRateOverrideResponse>;
