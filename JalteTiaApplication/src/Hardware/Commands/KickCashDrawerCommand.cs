using MediatR;

namespace JalteTia.Application.Hardware.Commands;

/// <summary>
/// Opens the cash drawer; Reason is written to the audit log.
/// </summary>
public record KickCashDrawerCommand(int CashierId, string Reason) : IRequest<KickCashDrawerResponse>;

public record KickCashDrawerResponse(bool Success, string? ErrorMessage);
