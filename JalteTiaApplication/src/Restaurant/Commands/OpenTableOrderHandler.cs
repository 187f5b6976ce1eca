/*
 * Creates an open order for an existing table and returns the new order's id.
 */
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using MediatR;
using JalteTia.Domain.Enums;
using JalteTia.Domain.Entities;

namespace JalteTia.Application.Restaurant.Commands;

public class OpenTableOrderHandler(IJalteTiaDbContext dbContext) : IRequestHandler<OpenTableOrderCommand, OpenTableOrderResponse> {
    public async Task<OpenTableOrderResponse> Handle(OpenTableOrderCommand command, CancellationToken cancellationToken) {
        // FirstAsync throws when no table has this id, so no order is added for a missing table.
        // The result itself is discarded.
        await dbContext.Tables.FirstAsync(t => t.Id == command.TableId, cancellationToken);

        var order = new Order {
            TableId = command.TableId,
            CashierId = command.CashierId,
            Status = OrderStatus.Open,
            CreatedAt = DateTime.UtcNow
        };

        dbContext.Orders.Add(order);
        await dbContext.SaveChangesAsync(cancellationToken);

        // order.Id is read only after SaveChangesAsync, so it holds the key as saved.
        return new OpenTableOrderResponse(order.Id);
    }
}
