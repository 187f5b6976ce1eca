/*
 * Creates a floor from the command's name and sort order, saves it and returns its id in the
 * response.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;

namespace JalteTia.Application.Restaurant.Commands;

public class CreateFloorHandler : IRequestHandler<CreateFloorCommand, CreateFloorResponse>
{
    private readonly IJalteTiaDbContext _dbContext;

    public CreateFloorHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<CreateFloorResponse> Handle(CreateFloorCommand command, CancellationToken cancellationToken)
    {
        var floor = new Floor
        {
            Name = command.Name,
            SortOrder = command.SortOrder
        };

        _dbContext.Floors.Add(floor);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // The id is read after SaveChangesAsync, so a key that the store generates on insert is
        // already set on the entity.
        return new CreateFloorResponse(floor.Id);
    }
}
