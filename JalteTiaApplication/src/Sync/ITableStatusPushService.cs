namespace JalteTia.Application.Sync;

/// <summary>
/// Pushes a restaurant table's status to the Host.
/// </summary>
public interface ITableStatusPushService
{
    /// <summary>
    /// Returns the Host's reply; DrainQueueAsync resends held pushes.
    /// </summary>
    Task<PushResponseDto> PushAsync(TableStatusPushDto dto, CancellationToken ct = default);

    Task DrainQueueAsync(CancellationToken ct = default);
}
