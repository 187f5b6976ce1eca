/*
 * Defines a MediatR request that carries an optional search term (null by default) and expects a
 * list of AdvanceCollectionSummary in return.
 */
using System.Collections.Generic;
using JalteTia.Application.Advance.Queries;
using MediatR;

namespace JalteTia.Application.Advance.Queries;
public record ListClosedAdvanceCollectionsQuery(string? SearchTerm = null)
	: IRequest<List<AdvanceCollectionSummary>>;
