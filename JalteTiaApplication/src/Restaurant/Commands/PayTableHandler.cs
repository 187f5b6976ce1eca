/*
 * Settles a table's order: it loads the order with its items and refuses one that is already
 * closed. It copies each item into a new completed sale whose total is the sum of unit price times
 * quantity. It then marks the order paid and frees the table along with any table merged with it.
 * One save persists all of this and returns the sale id and total.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Restaurant.Commands;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public class PayTableHandler : IRequestHandler<PayTableCommand, PayTableResponse>
{
    private readonly IJalteTiaDbContext _db;

    public PayTableHandler(IJalteTiaDbContext dbContext) => _db = dbContext;

    public async Task<PayTableResponse> Handle(PayTableCommand command, CancellationToken cancellationToken)
    {
        // הבאת ההזמנה עם פריטים
        var order = await _db.Orders
            .Include(o => o.Items)
            .FirstAsync(o => o.Id == command.OrderId, cancellationToken);
        // FirstAsync above throws when no order has the id; either a Paid status or a set ClosedAt
        // counts as closed, so paying twice is refused.
        if (order.Status == OrderStatus.Paid || order.ClosedAt is not null)
            throw new InvalidOperationException("Order is already closed.");

        // הבאת השולחן
        var table = await _db.Tables.FirstAsync(t => t.Id == order.TableId, cancellationToken);

        // חישוב סך הכל מסכם מהפריטים
        var total = order.Items.Sum(i => i.UnitPrice * i.Quantity);

        // יצירת מסמך מכירה
        var sale = new Sale
        {
            CashierId = command.CashierId,
            OrderId = order.Id,
            Status = SaleStatus.Completed,
            Subtotal = total,
            DiscountTotal = 0,
            Total = total,
            CreatedAt = DateTime.UtcNow
        };

        // The index becomes SortOrder, so sale lines follow the item collection's enumeration
        // order, starting at 0.
        for (var i = 0; i < order.Items.Count; i++)
        {
            var item = order.Items.ElementAt(i);
            sale.Items.Add(new SaleItem
            {
                ProductId = item.ProductId,
                ProductName = item.ProductName,
                TaxLabel = item.TaxLabel,
                UnitPrice = item.UnitPrice,
                Quantity = item.Quantity,
                LineTotal = item.UnitPrice * item.Quantity,
                SortOrder = i
            });
        }

        _db.Sales.Add(sale);

        // סגירת ההזמנה
        order.Status = OrderStatus.Paid;
        order.ClosedAt = DateTime.UtcNow;

        // שחרור השולחן
        table.Status = TableStatus.Free;
        // Only one merge link is followed: the partner table is freed and the link is cleared on
        // both tables.
        if (table.MergedWithTableId is not null)
        {
            // מאחד שולחנות — משחרר גם את השולחן הממוזג
            var merged = await _db.Tables.FirstAsync(t => t.Id == table.MergedWithTableId, cancellationToken);
            merged.Status = TableStatus.Free;
            merged.MergedWithTableId = null;
            table.MergedWithTableId = null;
        }

        // The sale insert, order closure and table changes are all saved in this single call, and
        // sale.Id is read only after it.
        await _db.SaveChangesAsync(cancellationToken);
        return new PayTableResponse(sale.Id, sale.Total);
    }
}
