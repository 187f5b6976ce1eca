/*
 * MediatR query with no parameters, whose handler answers with an online flag and a read-only list
 * of tax labels.
 */
using JalteTia.Domain.ValueObjects;
using MediatR;

namespace JalteTia.Application.Sdc.Queries;

public record GetSdcStatusQuery : IRequest<GetSdcStatusResponse>;

public record GetSdcStatusResponse(
    bool IsOnline,
    IReadOnlyList<TaxLabel> TaxLabels
);
