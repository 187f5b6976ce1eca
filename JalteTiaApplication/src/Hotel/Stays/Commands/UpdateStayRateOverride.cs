/*
 * Sets or clears the manual nightly-rate override on a checked-in stay, with a FluentValidation
 * validator for the command's inputs. The handler loads the stay, rejects any status other than
 * CheckedIn, saves the new value, then writes an audit entry holding the old override and the
 * approving manager. A sync push is started last, only when a sync service was injected.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Stays.Commands;

public record UpdateStayRateOverrideCommand(
    int StayId,
    decimal? RateOverride,
    string Reason,
    int OperatorCashierId,
    int ManagerCashierId,
    string ManagerName
) : IRequest<UpdateStayRateOverrideResponse>;

public record UpdateStayRateOverrideResponse(int StayId, decimal? RateOverride, decimal EffectiveRate);

public sealed class UpdateStayRateOverrideHandler : IRequestHandler<UpdateStayRateOverrideCommand, UpdateStayRateOverrideResponse>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IAuditLogger _audit;
    /// <summary>
    /// Optional: when no IStaySyncService is supplied, the constructor default leaves this null and
    /// the sync push is skipped.
    /// </summary>
    private readonly IStaySyncService? _staySync;

    public UpdateStayRateOverrideHandler(IJalteTiaDbContext db, IAuditLogger audit, IStaySyncService? staySync = null)
    { _db = db; _audit = audit; _staySync = staySync; }

    public async Task<UpdateStayRateOverrideResponse> Handle(UpdateStayRateOverrideCommand c, CancellationToken ct)
    {
        var stay = await _db.Stays.FirstOrDefaultAsync(s => s.Id == c.StayId, ct)
            ?? throw new KeyNotFoundException($"Stay {c.StayId} not found");

        if (stay.Status != Domain.Enums.StayStatus.CheckedIn)
            throw new InvalidOperationException($"Cannot override rate — stay is {stay.Status}.");

        // Captured before the assignment so the audit entry records the previous override.
        var oldRate = stay.RateOverride;
        stay.RateOverride = c.RateOverride;
        stay.UpdatedAt    = DateTime.UtcNow;
        // The change is committed before auditing, so a failing audit call still leaves the new
        // rate saved.
        await _db.SaveChangesAsync(ct);

        await _audit.LogAsync(
            c.OperatorCashierId,
            "RateOverride",
            "Stay",
            stay.Id.ToString(),
            new { RateOverride = oldRate },
            new { StayId = stay.Id, c.RateOverride, stay.NightlyRate,
                  c.Reason, ManagerCashierId = c.ManagerCashierId, c.ManagerName },
            null);

        // Not awaited, so the response does not wait for the push and sync errors never reach the
        // caller.
        _ = _staySync?.PushStayAsync(stay.Id);

        return new UpdateStayRateOverrideResponse(stay.Id, stay.RateOverride, stay.NightlyRate);
    }
}

public class UpdateStayRateOverrideValidator : AbstractValidator<UpdateStayRateOverrideCommand>
{
    public UpdateStayRateOverrideValidator()
    {
        RuleFor(x => x.StayId).GreaterThan(0);
        RuleFor(x => x.OperatorCashierId).GreaterThan(0);
        RuleFor(x => x.ManagerCashierId).GreaterThan(0);
        RuleFor(x => x.Reason).NotEmpty().MaximumLength(256);
        // A null override skips this rule and clears any existing override; 0 passes, while -5 is
        // rejected.
        RuleFor(x => x.RateOverride).GreaterThanOrEqualTo(0m)
            .When(x => x.RateOverride.HasValue);
    }
}
