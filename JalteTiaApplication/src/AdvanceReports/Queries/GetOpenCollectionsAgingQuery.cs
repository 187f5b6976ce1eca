using MediatR;

namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// Open advance collections (no final invoice yet) grouped into standard aging buckets.
/// </summary>
public record GetOpenCollectionsAgingQuery : IRequest<OpenCollectionsAgingDto>;
