/*
 * Moves the open order of the second table into the open order of the first, then links both
 * tables as merged and occupied. One SaveChangesAsync call at the end commits every change.
 */
using JalteTia.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using MediatR;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Restaurant.Commands;

public class MergeTablesHandler(IJalteTiaDbContext dbContext) : IRequestHandler<MergeTablesCommand> {
    public async Task Handle(MergeTablesCommand command, CancellationToken cancellationToken) {
        var table1 = await dbContext.Tables.FirstAsync(t => t.Id == command.TableId1, cancellationToken);
        var table2 = await dbContext.Tables.FirstAsync(t => t.Id == command.TableId2, cancellationToken);
        
        // FirstAsync throws if the first table has no open order. The second table may have none,
        // and then only the tables are linked.
        var order1 = await dbContext.Orders.FirstAsync(o => o.TableId == command.TableId1 && o.Status == OrderStatus.Open, cancellationToken);
        var order2 = await dbContext.Orders.FirstOrDefaultAsync(o => o.TableId == command.TableId2 && o.Status == OrderStatus.Open, cancellationToken);

        if (order2 != null) {
            var items2 = await dbContext.OrderItems.Where(x => x.OrderId == order2.Id).ToListAsync(cancellationToken);
            // Reassigning OrderId moves each item to the surviving order, and the final save
            // persists it.
            foreach (var item in items2) item.OrderId = order1.Id;
            
            order2.Status = OrderStatus.Merged; // Oznacz jako scalone
            order2.ClosedAt = DateTime.UtcNow;
        }

        table1.MergedWithTableId = table2.Id;
        table2.MergedWithTableId = table1.Id;
        table1.Status = TableStatus.Occupied;
        table2.Status = TableStatus.Occupied;

        await dbContext.SaveChangesAsync(cancellationToken);
    }
}
