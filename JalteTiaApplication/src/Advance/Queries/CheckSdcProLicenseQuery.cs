using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using MediatR;

namespace JalteTia.Application.Advance.Queries;

/// <summary>
/// Asks whether the SDC holds a Pro licence (advance invoices need it). ForceRefresh drops the
/// cached answer first so the device is probed again.
/// </summary>
public record CheckSdcProLicenseQuery(bool ForceRefresh = false) : IRequest<SdcProLicenseStatus>;

public class CheckSdcProLicenseHandler : IRequestHandler<CheckSdcProLicenseQuery, SdcProLicenseStatus>
{
    private readonly ISdcProLicenseCache _cache;

    public CheckSdcProLicenseHandler(ISdcProLicenseCache cache)
    {
        _cache = cache;
    }

    public async Task<SdcProLicenseStatus> Handle(CheckSdcProLicenseQuery query, CancellationToken cancellationToken)
    {
        if (query.ForceRefresh)
            _cache.Invalidate();
        return await _cache.GetOrProbeAsync(cancellationToken);
    }
}
