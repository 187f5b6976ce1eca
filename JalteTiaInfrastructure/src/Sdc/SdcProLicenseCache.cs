using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Infrastructure.Sdc;

/// <summary>
/// Singleton cache della licenza Pro SDC.
/// Il responso è cachato in memoria (nessuna persistenza DB).
/// </summary>
public class SdcProLicenseCache : ISdcProLicenseCache
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly SemaphoreSlim _lock = new(1, 1);
    private SdcProLicenseStatus? _current;

    public SdcProLicenseCache(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public SdcProLicenseStatus? Current => _current;

    /// <summary>
    /// Restituisce la licenza cachata, oppure esegue il probe e la cacha.
    /// Thread-safe (semaforo).
    /// </summary>
    public async Task<SdcProLicenseStatus?> GetOrProbeAsync(CancellationToken cancellationToken = default)
    {
        // Fast path without the lock; once a licence is cached, callers never wait on the
        // semaphore.
        if (_current != null) return _current;

        await _lock.WaitAsync(cancellationToken);
        try
        {
            // Re-check under the lock so concurrent first callers trigger only one probe.
            if (_current != null) return _current; // double-check

            // A fresh scope is created per probe because this cache outlives any request scope
            // that ISdcClient may belong to.
            using var scope = _scopeFactory.CreateScope();
            var sdcClient = scope.ServiceProvider.GetRequiredService<ISdcClient>();
            // A null result is stored as-is, so the next call probes again rather than caching "no
            // answer".
            _current = await sdcClient.CheckProLicenseAsync(cancellationToken);
            return _current;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Invalida la cache (forza nuovo probe alla prossima richiesta).
    /// </summary>
    public void Invalidate()
    {
        // Without taking the lock, a probe already in flight can still write its result after
        // this.
        _current = null;
    }
}
