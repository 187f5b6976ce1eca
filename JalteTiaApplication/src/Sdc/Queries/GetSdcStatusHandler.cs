/*
 * Answers the SDC status query by reading the injected monitor's online flag and tax labels and
 * returning them in an already completed task.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;

namespace JalteTia.Application.Sdc.Queries;

public class GetSdcStatusHandler : IRequestHandler<GetSdcStatusQuery, GetSdcStatusResponse>
{
    private readonly ISdcStatusMonitor _statusMonitor;

    public GetSdcStatusHandler(ISdcStatusMonitor statusMonitor)
    {
        _statusMonitor = statusMonitor;
    }

    public Task<GetSdcStatusResponse> Handle(GetSdcStatusQuery request, CancellationToken cancellationToken)
    {
        // Both properties are read on every call, and the handler keeps no copy between queries.
        var response = new GetSdcStatusResponse(_statusMonitor.IsOnline, _statusMonitor.TaxLabels);
        return Task.FromResult(response);
    }
}
