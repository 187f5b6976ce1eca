/*
 * Returns purchase-order summaries, newest first, optionally narrowed to one status. Handle loads
 * every order with its lines and every supplier, then filters, sorts and maps in memory. Supplier
 * names come from a dictionary keyed by supplier id.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Domain.Entities;

namespace JalteTia.Application.Inventory.Queries;

public class GetPurchaseOrdersHandler : IRequestHandler<GetPurchaseOrdersQuery, List<PurchaseOrderDto>>
{
    private readonly JalteTia.Application.Common.Interfaces.IJalteTiaDbContext _dbContext;

    public GetPurchaseOrdersHandler(JalteTia.Application.Common.Interfaces.IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<List<PurchaseOrderDto>> Handle(GetPurchaseOrdersQuery query, CancellationToken cancellationToken)
    {
        // Lines are loaded only so each summary can report how many lines the order has.
        var orders = await _dbContext.PurchaseOrders
            .Include(o => o.Lines)
            .ToListAsync(cancellationToken);

        var suppliers = await _dbContext.Suppliers.ToListAsync(cancellationToken);
        var supplierNames = suppliers.ToDictionary(s => s.Id, s => s.Name);

        // The status filter runs in memory after all orders are loaded. With no filter, every
        // status is returned.
        if (query.StatusFilter.HasValue)
        {
            orders = orders.Where(o => o.Status == query.StatusFilter.Value).ToList();
        }

        // An order whose supplier id matches no loaded supplier gets "Unknown" as its supplier
        // name.
        return orders
            .OrderByDescending(o => o.CreatedAt)
            .Select(o => new PurchaseOrderDto(
                o.Id,
                o.SupplierId,
                supplierNames.GetValueOrDefault(o.SupplierId, "Unknown"),
                o.Status,
                o.CreatedAt,
                o.ReceivedAt,
                o.Notes,
                o.Lines.Count))
            .ToList();
    }
}
