/*
 * Builds a purchase order detail from three lookups run in order: the order with its lines, then
 * its supplier, then the products on those lines. Supplier and product names are joined in memory,
 * and an unknown order id yields null instead of an exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;

namespace JalteTia.Application.Inventory.Queries;

public class GetPurchaseOrderDetailHandler : IRequestHandler<GetPurchaseOrderDetailQuery, PurchaseOrderDetailDto>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetPurchaseOrderDetailHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<PurchaseOrderDetailDto> Handle(GetPurchaseOrderDetailQuery query, CancellationToken cancellationToken)
    {
        var purchaseOrder = await _dbContext.PurchaseOrders
            .Include(po => po.Lines)
            .FirstOrDefaultAsync(po => po.Id == query.PurchaseOrderId, cancellationToken);

        // The ! only suppresses the nullable warning, and the value is still null, so callers must
        // check for it.
        if (purchaseOrder == null)
            return null!;

        var supplier = await _dbContext.Suppliers
            .FirstOrDefaultAsync(s => s.Id == purchaseOrder.SupplierId, cancellationToken);

        // Distinct shortens the id list sent to the Contains query when several lines share a
        // product.
        var productIds = purchaseOrder.Lines.Select(l => l.ProductId).Distinct().ToList();
        var products = await _dbContext.Products
            .Where(p => productIds.Contains(p.Id))
            .ToListAsync(cancellationToken);

        var productDict = products.ToDictionary(p => p.Id, p => p.Name);

        // A line whose product was not found gets an empty name, as a missing supplier does below.
        // Line order follows the loaded Lines collection.
        var lines = purchaseOrder.Lines.Select(l => new POLineDto(
            l.Id,
            l.ProductId,
            productDict.GetValueOrDefault(l.ProductId, ""),
            l.QuantityOrdered,
            l.QuantityReceived,
            l.UnitCost
        )).ToList();

        return new PurchaseOrderDetailDto(
            purchaseOrder.Id,
            purchaseOrder.SupplierId,
            supplier?.Name ?? "",
            purchaseOrder.Status,
            purchaseOrder.CreatedAt,
            purchaseOrder.ReceivedAt,
            purchaseOrder.Notes,
            lines
        );
    }
}
