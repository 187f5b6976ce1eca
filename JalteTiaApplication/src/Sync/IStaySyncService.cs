using System.Threading;
using System.Threading.Tasks;

namespace JalteTia.Application.Sync;

/// <summary>
/// Pushes a stay record to the Host and drains the retry queue on demand.
/// </summary>
public interface IStaySyncService
{
    /// <summary>
    /// Identified by local stay id; retried by DrainQueueAsync when it fails.
    /// </summary>
    Task PushStayAsync(int stayId, CancellationToken ct = default);
    Task DrainQueueAsync(CancellationToken ct = default);
}
