using MediatR;

namespace JalteTia.Application.AdvanceReports.Queries;

/// <summary>
/// Current uncollected retail credit sales grouped into standard aging buckets.
/// </summary>
public record GetOpenCollectionsAgingQuery : IRequest<OpenCollectionsAgingDto>;
