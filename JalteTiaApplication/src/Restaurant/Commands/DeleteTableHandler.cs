/*
 * Handles table deletion as a soft delete: it loads the table by id, sets it inactive and saves,
 * so the row stays in the store.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public class DeleteTableHandler : IRequestHandler<DeleteTableCommand>
{
    private readonly IJalteTiaDbContext _dbContext;

    public DeleteTableHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task Handle(DeleteTableCommand command, CancellationToken cancellationToken)
    {
        // FirstAsync throws InvalidOperationException when no table has this id, so an unknown id
        // fails rather than doing nothing.
        var table = await _dbContext.Tables
            .FirstAsync(t => t.Id == command.TableId, cancellationToken);

        table.IsActive = false;
        await _dbContext.SaveChangesAsync(cancellationToken);
    }
}
