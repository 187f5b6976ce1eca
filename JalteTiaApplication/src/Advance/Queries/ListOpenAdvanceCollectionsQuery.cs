using MediatR;

namespace JalteTia.Application.Advance.Queries;

/// <summary>
/// MediatR request answered with a list of summaries; SearchTerm defaults to null.
/// </summary>
public record ListOpenAdvanceCollectionsQuery(string? SearchTerm = null)
    : IRequest<List<AdvanceCollectionSummary>>;
