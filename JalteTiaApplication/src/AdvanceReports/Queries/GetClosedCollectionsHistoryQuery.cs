using System;
using System.Collections.Generic;
using MediatR;

namespace JalteTia.Application.AdvanceReports.Queries;

// Returns all closed collections, optionally filtered by date range.
public record GetClosedCollectionsHistoryQuery(
    DateTime? From = null,
    DateTime? To = null
) : IRequest<List<ClosedCollectionRow>>;
