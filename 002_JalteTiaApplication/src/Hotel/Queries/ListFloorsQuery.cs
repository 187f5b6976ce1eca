using MediatR;

namespace JalteTia.Application.Hotel.Queries;

/// <summary>
/// Parameterless record, so all instances compare equal; the handler returns read-only floor
/// summaries.
/// </summary>
public record ListFloorsQuery : IRequest<IReadOnlyList<FloorSummary>>;
