/*
 * Exposes a live connection to the Host. StartAsync and StopAsync drive its lifecycle, State
 * reports the current SyncHubState, and StateChanged fires on each transition. The other events
 * signal Host-side changes. Most of them carry ids or kinds, such as catalog entity names or stock
 * id arrays, so subscribers can decide what to pull.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Sync;

public interface ISyncHubClient
{
    SyncHubState State { get; }

    event Action<SyncHubState>? StateChanged;

    event Action<string[]>? CatalogChanged;
    event Action? CashiersChanged;
    event Action? CustomersChanged;
    event Action? SuppliersChanged;
    event Action<int[]>? StockChanged;
    event Action<int, decimal, decimal>? StockLow;

    event Action? ForceResync;
    event Action? DeviceBlocked;

    event Action<int, int?, int?>? RoomChanged;

    event Action<int?, int?>? HotelCatalogChanged;

    event Action<PropertyKind?>? PropertyKindChanged;

    event Action<int, int?, int?>? TableChanged;

    event Action<int, int?, string, int?>? FloorChanged;

    event Action<int, int?>? StaysChanged;

    event Action? RoomRateOverridesChanged;

    event Action? OrgMetadataChanged;

    Task StartAsync(CancellationToken ct = default);
    Task StopAsync();
}
