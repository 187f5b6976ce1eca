/*
 * Asks the cash drawer to open, writes an audit entry with the cashier, reason and outcome, then
 * returns whether it opened, with an error message only when it did not.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;

namespace JalteTia.Application.Hardware.Commands;

public class KickCashDrawerHandler
    : IRequestHandler<KickCashDrawerCommand, KickCashDrawerResponse>
{
    private readonly ICashDrawer _drawer;
    private readonly IAuditLogger _audit;

    public KickCashDrawerHandler(ICashDrawer drawer, IAuditLogger audit)
    {
        _drawer = drawer;
        _audit = audit;
    }

    public async Task<KickCashDrawerResponse> Handle(
        KickCashDrawerCommand command,
        CancellationToken cancellationToken)
    {
        var opened = await _drawer.KickAsync();

        // The audit entry is written after the kick whatever the outcome, so failed attempts are
        // recorded too.
        await _audit.LogAsync(
            command.CashierId,
            "CashDrawerKick",
            "Hardware",
            string.Empty,
            null,
            null,
            $"Cash drawer kick. Reason: {command.Reason} | " +
            $"Result: {(opened ? "Success" : "Failed")}");

        return new KickCashDrawerResponse(
            opened,
            opened ? null : "Cash drawer did not respond");
    }
}
