/*
 * MediatR request for a list of top sellers between two dates, with Limit defaulting to ten.
 */
using MediatR;

namespace JalteTia.Application.Reports.Queries;

public record GetTopSellersQuery(
    DateTime DateFrom,
    DateTime DateTo,
    int Limit = 10
) : IRequest<List<TopSellerDto>>;
