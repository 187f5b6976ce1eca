/*
 * Declares a MediatR request whose handler returns an AdvanceCollectionDetail for the given anchor
 * invoice number.
 */
using JalteTia.Domain.Entities;
using MediatR;

namespace JalteTia.Application.Advance.Queries
{
    public record GetAdvanceCollectionDetailQuery(string AnchorInvoiceNumber) : IRequest<AdvanceCollectionDetail>;
}
