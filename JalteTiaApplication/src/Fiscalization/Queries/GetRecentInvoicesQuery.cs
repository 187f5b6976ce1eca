/*
 * MediatR request whose handler answers with a list of RecentInvoiceDto.
 */
using MediatR;

namespace JalteTia.Application.Fiscalization.Queries;

/// <summary>
/// Defaults are Count 10 and HasBuyerTin null.
/// </summary>
public record GetRecentInvoicesQuery(int Count = 10, bool? HasBuyerTin = null)
    : IRequest<List<RecentInvoiceDto>>;
