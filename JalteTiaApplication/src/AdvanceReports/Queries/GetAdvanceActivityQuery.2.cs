/*
 * Defines a MediatR request that carries a date range and a grain and is answered with a list of
 * AdvanceActivityRow.
 */
using System;
using System.Collections.Generic;
using MediatR;

namespace JalteTia.Application.AdvanceReports.Queries;

public record GetAdvanceActivityQuery(
    DateTime                From,
    DateTime                To,
    AdvanceActivityGrain    Grain
) : IRequest<List<AdvanceActivityRow>>;
