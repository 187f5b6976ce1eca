using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Sync;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Hotel;

/// <summary>
/// Night audit: posts one room charge per night that has passed to the open folio of every
/// in-house stay, priced by <see cref="IRateResolver"/>. Check-in already posts the nights up to
/// the expected departure, so a night that has a room charge (matched on NightDate) is skipped;
/// in practice this adds the nights of guests who stay on past their expected departure. Each
/// stay that got a charge is pushed to the back office. Runs hourly once started.
/// </summary>
public class AccommodationPostingService
{
    private static readonly TimeSpan TickInterval = TimeSpan.FromHours(1);

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IStaySyncService _staySync;
    private readonly ILogger<AccommodationPostingService> _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly PeriodicLoop _loop;

    public AccommodationPostingService(
        IServiceScopeFactory scopeFactory,
        IStaySyncService staySync,
        ILogger<AccommodationPostingService> logger)
    {
        _scopeFactory = scopeFactory;
        _staySync = staySync;
        _logger = logger;
        _loop = new PeriodicLoop(TickInterval, ct => PostDueNightsAsync(DateTime.UtcNow, ct), logger, "Night audit pass");
    }

    public Task StartAsync() => _loop.StartAsync();

    public Task StopAsync() => _loop.StopAsync();

    /// <summary>
    /// Posts the missing charges for nights before <paramref name="nowUtc"/>'s date and returns
    /// how many were posted.
    /// </summary>
    public async Task<int> PostDueNightsAsync(DateTime nowUtc, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        var posted = 0;
        var pushed = new List<int>();
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            var rates = scope.ServiceProvider.GetRequiredService<IRateResolver>();
            var today = nowUtc.Date;

            var stays = await db.Stays
                .Include(s => s.Folio).ThenInclude(f => f!.Items)
                .Where(s => s.Status == StayStatus.Open && s.ActualDepartureUtc == null)
                .ToListAsync(ct);

            foreach (var stay in stays)
            {
                if (stay.Folio is not { } folio || folio.Status != FolioStatus.Open)
                    continue;

                var charged = folio.Items
                    .Where(i => i.Kind == FolioItemKind.RoomCharge)
                    .Select(i => (DateTime?)i.NightDate)
                    .ToHashSet();

                var stayPosted = 0;
                for (var night = stay.ArrivalUtc.Date; night < today; night = night.AddDays(1))
                {
                    if (charged.Contains(night))
                        continue;

                    var rate = await rates.ResolveRateForNightAsync(stay.RoomId, stay.Id, night, ct);
                    db.FolioItems.Add(new FolioItem
                    {
                        RequestId = Guid.NewGuid(),
                        FolioId = folio.Id,
                        Kind = FolioItemKind.RoomCharge,
                        Description = $"Habitación · noche {night:yyyy-MM-dd}",
                        UnitPrice = rate,
                        Quantity = 1m,
                        LineTotal = rate,
                        NightDate = night,
                        PostedAtUtc = nowUtc,
                        PostedByCashierId = 0,
                        CreatedAt = nowUtc,
                        UpdatedAt = nowUtc,
                    });
                    stayPosted++;
                }

                if (stayPosted > 0)
                {
                    folio.UpdatedAt = nowUtc;
                    posted += stayPosted;
                    pushed.Add(stay.Id);
                }
            }

            await db.SaveChangesAsync(ct);
        }
        finally
        {
            _gate.Release();
        }

        foreach (var stayId in pushed)
            await _staySync.PushStayAsync(stayId, ct);
        if (posted > 0)
            _logger.LogInformation("Night audit posted {Count} room charge(s) on {Stays} stay(s)", posted, pushed.Count);
        return posted;
    }
}
