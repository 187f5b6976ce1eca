/*
 * Handles a create-cashier command by building an active Cashier with a hashed PIN, saving it
 * through the injected database context, and returning the new cashier's Id.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;

namespace JalteTia.Application.Cashiers.Commands;

public class CreateCashierHandler : IRequestHandler<CreateCashierCommand, Guid>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IPinHasher _pinHasher;

    public CreateCashierHandler(IJalteTiaDbContext dbContext, IPinHasher pinHasher)
    {
        _dbContext = dbContext;
        _pinHasher = pinHasher;
    }

    public async Task<Guid> Handle(CreateCashierCommand command, CancellationToken cancellationToken)
    {
        // Only the PIN's hash from the injected hasher is set on the entity, not the PIN itself.
        var cashier = new Cashier
        {
            Name = command.Name,
            PinHash = HashPin(command.Pin),
            Role = command.Role,
            IsActive = true
        };

        _dbContext.Cashiers.Add(cashier);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // Read after the save completes, so a key set while saving is included.
        return cashier.Id;
    }

    private string HashPin(string pin) => _pinHasher.Hash(pin);
}
