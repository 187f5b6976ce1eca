/*
 * Updates an existing table from the command: it loads the table by id, overwrites its name,
 * seats, shape, position and size with the command's values, and saves.
 */
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Commands;

public class UpdateTableHandler : IRequestHandler<UpdateTableCommand>
{
    private readonly IJalteTiaDbContext _dbContext;

    public UpdateTableHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task Handle(UpdateTableCommand command, CancellationToken cancellationToken)
    {
        // FirstAsync throws if no table has this id, so an unknown id fails the request instead of
        // creating a table.
        var table = await _dbContext.Tables.FirstAsync(t => t.Id == command.TableId, cancellationToken);
        table.Name = command.Name;
        table.Seats = command.Seats;
        table.Shape = command.Shape;
        table.PositionX = command.PositionX;
        table.PositionY = command.PositionY;
        table.Width = command.Width;
        table.Height = command.Height;
        await _dbContext.SaveChangesAsync(cancellationToken);
    }
}
