/*
 * Adds a product to a restaurant order and sends a kitchen ticket for it. The handler loads the
 * product, the order with its items, and the order's table. If the order has no items yet, it
 * marks the table occupied. It then either raises the quantity of the order's existing line for
 * that product or creates a new line that copies name, tax label, price and station from the
 * product. It saves before printing, so the item stays stored even if printing fails; a successful
 * print sets the line's printed flag and saves again.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public class AddItemToOrderHandler : IRequestHandler<AddItemToOrderCommand>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IKitchenPrinter _kitchenPrinter;

    public AddItemToOrderHandler(IJalteTiaDbContext dbContext, IKitchenPrinter kitchenPrinter)
    {
        _dbContext = dbContext;
        _kitchenPrinter = kitchenPrinter;
    }

    public async Task Handle(AddItemToOrderCommand command, CancellationToken cancellationToken)
    {
        // 1. Намираме артикула, поръчката и масата
        var product = await _dbContext.Products.FirstAsync(p => p.Id == command.ProductId, cancellationToken);
        // FirstAsync throws when no row matches, so a missing product, order or table stops the
        // handler before anything is saved; Include loads Items so the empty check and the product
        // lookup see existing lines.
        var order = await _dbContext.Orders.Include(o => o.Items).FirstAsync(o => o.Id == command.OrderId, cancellationToken);
        var table = await _dbContext.Tables.FirstAsync(t => t.Id == order.TableId, cancellationToken);

        if (order.Items.Count == 0) table.Status = TableStatus.Occupied;

        var existingItem = order.Items.FirstOrDefault(i => i.ProductId == command.ProductId);

        if (existingItem is not null)
        {
            existingItem.Quantity += command.Quantity;
        }
        else
        {
            var newItem = new OrderItem
            {
                OrderId = command.OrderId,
                ProductId = command.ProductId,
                ProductName = product.Name,
                TaxLabel = product.TaxLabel,
                UnitPrice = product.UnitPrice,
                Quantity = command.Quantity,
                AddedById = command.CashierId,
                AddedAt = DateTime.UtcNow,
                PrintedToKitchen = false,
                PreparationStation = product.PreparationStation
            };
            existingItem = newItem;
            _dbContext.OrderItems.Add(newItem);
        }
        await _dbContext.SaveChangesAsync(cancellationToken);

        try
        {
            // The ticket lists only the quantity just added: a line already holding 2 that
            // receives 3 prints 3, not 5.
            await _kitchenPrinter.PrintNewItemsAsync(command.OrderId, new List<KitchenPrintItem>
            {
                new KitchenPrintItem(product.Name, command.Quantity, product.PreparationStation, table.Name)
            });

            existingItem.PrintedToKitchen = true;
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
        catch
        {
            // Грешките при печат не прекъсват добавянето на артикула
        }
    }
}
