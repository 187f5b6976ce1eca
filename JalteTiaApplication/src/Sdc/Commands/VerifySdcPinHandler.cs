/*
 * Forwards the PIN to the SDC client and returns its verification result unchanged. Only on a
 * Verified result does it also refresh the status monitor, so the monitor reloads its state after
 * a successful PIN entry.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using MediatR;

namespace JalteTia.Application.Sdc.Commands;

public class VerifySdcPinHandler : IRequestHandler<VerifySdcPinCommand, VerifySdcPinResponse>
{
    private readonly ISdcClient _sdcClient;
    private readonly ISdcStatusMonitor _statusMonitor;

    public VerifySdcPinHandler(ISdcClient sdcClient, ISdcStatusMonitor statusMonitor)
    {
        _sdcClient = sdcClient;
        _statusMonitor = statusMonitor;
    }

    public async Task<VerifySdcPinResponse> Handle(VerifySdcPinCommand request, CancellationToken cancellationToken)
    {
        var result = await _sdcClient.VerifyPinAsync(request.Pin, cancellationToken);
        if (result == SdcPinVerifyResult.Verified)
        {
            // Any result other than Verified leaves the monitor untouched.
            await _statusMonitor.RefreshAsync();
        }

        return new VerifySdcPinResponse(result);
    }
}
