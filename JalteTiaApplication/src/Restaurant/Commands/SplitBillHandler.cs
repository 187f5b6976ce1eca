/*
 * Splits an order's bill into separate completed sales, one per requested group. The order and its
 * items are loaded once, then each group takes the items whose product matches it, tags them with
 * the group number, and copies them into a new sale. Each sale is saved inside the loop, so its
 * generated id can be collected for the response.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public class SplitBillHandler : IRequestHandler<SplitBillCommand, SplitBillResponse>
{
    private readonly IJalteTiaDbContext _dbContext;

    public SplitBillHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<SplitBillResponse> Handle(SplitBillCommand command, CancellationToken cancellationToken)
    {
        // FirstAsync throws when no order has the given id, so nothing is saved in that case.
        var order = await _dbContext.Orders
            .Include(o => o.Items)
            .FirstAsync(o => o.Id == command.OrderId, cancellationToken);

        var saleIds = new List<int>();

        foreach (var group in command.Groups)
        {
            var itemsInGroup = order.Items.Where(i => i.ProductId == group.ProductId).ToList();
            foreach (var item in itemsInGroup)
                item.SplitBillGroup = group.GroupNumber;

            var sale = new Sale
            {
                CashierId = command.CashierId,
                OrderId = order.Id,
                Status = Domain.Enums.SaleStatus.Completada,
                Subtotal = itemsInGroup.Sum(i => i.UnitPrice * i.Quantity),
                DiscountTotal = 0,
                Total = itemsInGroup.Sum(i => i.UnitPrice * i.Quantity),
                CreatedAt = DateTime.UtcNow
            };

            for (var idx = 0; idx < itemsInGroup.Count; idx++)
            {
                var item = itemsInGroup[idx];
                sale.Items.Add(new SaleItem
                {
                    ProductId = item.ProductId,
                    ProductName = item.ProductName,
                    TaxLabel = item.TaxLabel,
                    UnitPrice = item.UnitPrice,
                    Quantity = item.Quantity,
                    LineTotal = item.UnitPrice * item.Quantity,
                    SortOrder = idx
                });
            }

            _dbContext.Sales.Add(sale);
            // This save also stores the group tags set above, and it fills in sale.Id before that
            // id is read.
            await _dbContext.SaveChangesAsync(cancellationToken);
            saleIds.Add(sale.Id);
        }

        // If there are no groups, no sales are created and the returned list is empty.
        return new SplitBillResponse(saleIds);
    }
}
