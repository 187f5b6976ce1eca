/*
 * Turns a create command into a new active Cashier, storing a hex SHA-256 digest of the PIN
 * instead of the PIN itself, saves it, and returns the new cashier's Id.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using System.Security.Cryptography;
using System.Text;

namespace JalteTia.Application.Cashiers.Commands;

public class CreateCashierHandler : IRequestHandler<CreateCashierCommand, Guid>
{
    private readonly IJalteTiaDbContext _dbContext;

    public CreateCashierHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Guid> Handle(CreateCashierCommand command, CancellationToken cancellationToken)
    {
        var cashier = new Cashier
        {
            Name = command.Name,
            PinHash = HashPin(command.Pin),
            Role = command.Role,
            IsActive = true
        };

        _dbContext.Cashiers.Add(cashier);
        await _dbContext.SaveChangesAsync(cancellationToken);

        return cashier.Id;
    }

    private static string HashPin(string pin)
    {
        // The PIN is UTF-8 encoded before hashing, and the 32-byte digest becomes a 64-character
        // lowercase hex string, so equal PINs always give equal hashes.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(pin));
        return Convert.ToHexStringLower(bytes);
    }
}
