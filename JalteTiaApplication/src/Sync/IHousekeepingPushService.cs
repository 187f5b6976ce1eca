namespace JalteTia.Application.Sync;

/// <summary>
/// Pushes a room's cleaning status to the Host.
/// </summary>
public interface IHousekeepingPushService
{
    /// <summary>
    /// Returns the Host's reply; DrainQueueAsync resends held pushes.
    /// </summary>
    Task<PushResponseDto> PushAsync(HousekeepingPushDto dto, CancellationToken ct = default);

    /// <summary>
    /// Resends queued cleaning-status pushes.
    /// </summary>
    Task DrainQueueAsync(CancellationToken ct = default);
}
