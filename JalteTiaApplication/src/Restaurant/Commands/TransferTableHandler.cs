/*
 * Moves the open order from one table to another and swaps the two tables' statuses. All changes
 * are stored in one save at the end.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public class TransferTableHandler : IRequestHandler<TransferTableCommand>
{
    private readonly IJalteTiaDbContext _dbContext;

    public TransferTableHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task Handle(TransferTableCommand command, CancellationToken cancellationToken)
    {
        var toTable = await _dbContext.Tables.FirstAsync(t => t.Id == command.ToTableId, cancellationToken);
        // The target is checked first, so an occupied target stops the call before the source
        // table or its order is loaded.
        if (toTable.Status == TableStatus.Ocupada)
            throw new InvalidOperationException("The target table is not available.");

        var fromTable = await _dbContext.Tables.FirstAsync(t => t.Id == command.FromTableId, cancellationToken);
        // If the source table has no open order, FirstAsync throws and no status is changed.
        var order = await _dbContext.Orders.FirstAsync(
            o => o.TableId == command.FromTableId && o.Status == OrderStatus.Abierta, cancellationToken);

        order.TableId = command.ToTableId;
        fromTable.Status = TableStatus.Libre;
        toTable.Status = TableStatus.Ocupada;

        await _dbContext.SaveChangesAsync(cancellationToken);
    }
}
