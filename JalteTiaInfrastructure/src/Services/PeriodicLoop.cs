using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Services;

/// <summary>
/// The background loop of the batch uploaders and the night audit: runs a pass, waits the
/// interval, and runs it again until stopped. A pass that throws is logged as "{what} failed" and
/// the loop keeps running, so what it left undone is retried on the next pass; cancellation ends
/// the loop.
/// </summary>
public sealed class PeriodicLoop
{
    private readonly TimeSpan _interval;
    private readonly Func<CancellationToken, Task> _pass;
    private readonly ILogger _logger;
    private readonly string _what;
    private CancellationTokenSource? _cts;
    private Task? _loop;

    public PeriodicLoop(TimeSpan interval, Func<CancellationToken, Task> pass, ILogger logger, string what)
    {
        _interval = interval;
        _pass = pass;
        _logger = logger;
        _what = what;
    }

    public Task StartAsync()
    {
        // A second start while the loop is still running is ignored, so only one loop ever runs
        // at a time.
        if (_loop != null && !_loop.IsCompleted)
        {
            return Task.CompletedTask;
        }

        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _loop = Task.Run(() => RunLoopAsync(token), token);
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        if (_cts == null)
        {
            return;
        }

        // Cancellation ends the delay or the pending pass; the loop exits on
        // OperationCanceledException.
        _cts.Cancel();
        try
        {
            if (_loop != null)
            {
                await _loop.ConfigureAwait(false);
            }
        }
        catch
        {
        }

        // Clearing the fields lets StartAsync begin a fresh loop later.
        _cts.Dispose();
        _cts = null;
        _loop = null;
    }

    private async Task RunLoopAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await _pass(stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "{What} failed", _what);
            }

            try
            {
                await Task.Delay(_interval, stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }
}
