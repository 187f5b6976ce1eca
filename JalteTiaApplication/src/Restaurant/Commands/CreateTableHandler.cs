/*
 * Turns a table-creation command into a new table entity, adds it to the context, saves, and
 * returns the new table's key in the response.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Restaurant.Commands;

public class CreateTableHandler : IRequestHandler<CreateTableCommand, CreateTableResponse>
{
    private readonly IJalteTiaDbContext _dbContext;

    public CreateTableHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<CreateTableResponse> Handle(CreateTableCommand command, CancellationToken cancellationToken)
    {
        // Status and IsActive take no value from the command, so every new table starts as free
        // and active whatever the caller sends.
        var table = new Table
        {
            Name = command.Name,
            FloorId = command.FloorId,
            Seats = command.Seats,
            Shape = command.Shape,
            Status = TableStatus.Free,
            PositionX = command.PositionX,
            PositionY = command.PositionY,
            Width = command.Width,
            Height = command.Height,
            IsActive = true,
        };

        _dbContext.Tables.Add(table);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // If the key is generated on save, table.Id is only filled in once SaveChangesAsync
        // completes, which is why it is read after the save.
        return new CreateTableResponse(table.Id);
    }
}
