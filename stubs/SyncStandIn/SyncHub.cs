// Stand-in for the sync back office (stubs/SyncStandIn): its SignalR hub at "/hubs/sync". The
// device only listens; the back office sends the events (CatalogChanged, DeviceBlocked, ...) to
// every connection through IHubContext. A connection while no device is active is closed.
using Microsoft.AspNetCore.SignalR;

namespace SyncStandIn;

public sealed class SyncHub(BackOffice backOffice) : Hub
{
    public override Task OnConnectedAsync()
    {
        bool active;
        lock (backOffice.Lock) active = backOffice.DeviceIsActive;
        if (!active) Context.Abort();
        return base.OnConnectedAsync();
    }
}
