/*
 * Two MediatR handlers change restaurant seating through the shared database context: one splits a
 * merged table pair, the other renames and reorders a floor. Each loads its entity with
 * FirstAsync, so an unknown id throws, then edits tracked properties and commits with one save.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Restaurant.Commands;

public class UnmergeTablesHandler : IRequestHandler<UnmergeTablesCommand> {
    private readonly IJalteTiaDbContext _dbContext;
    public UnmergeTablesHandler(IJalteTiaDbContext dbContext) { _dbContext = dbContext; }
    public async Task Handle(UnmergeTablesCommand command, CancellationToken cancellationToken) {
        var primaryTable = await _dbContext.Tables.FirstAsync(t => t.Id == command.TableId, cancellationToken);
        // A table with no partner link returns without saving anything.
        if (primaryTable.MergedWithTableId.HasValue) {
            var secondaryTable = await _dbContext.Tables.FirstAsync(t => t.Id == primaryTable.MergedWithTableId, cancellationToken);
            primaryTable.MergedWithTableId = null;
            secondaryTable.MergedWithTableId = null;
            // Only the partner becomes Available; the requested table keeps its status, and both
            // cleared links commit in the single save below.
            secondaryTable.Status = TableStatus.Available;
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
    }
}

public class UpdateFloorHandler : IRequestHandler<UpdateFloorCommand> {
    private readonly IJalteTiaDbContext _dbContext;
    public UpdateFloorHandler(IJalteTiaDbContext dbContext) { _dbContext = dbContext; }
    public async Task Handle(UpdateFloorCommand command, CancellationToken cancellationToken) {
        var floor = await _dbContext.Floors.FirstAsync(f => f.Id == command.FloorId, cancellationToken);
        // Both fields are overwritten from the command unchecked.
        floor.Name = command.Name;
        floor.SortOrder = command.SortOrder;
        await _dbContext.SaveChangesAsync(cancellationToken);
    }
}
