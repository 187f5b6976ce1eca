/*
 * Sets up the first admin cashier account. The validator requires a 2–100 character name and a 4–6
 * digit PIN. The handler refuses if any admin cashier already exists; otherwise it saves a new
 * active admin with a hashed PIN and returns the saved id and name.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Setup.Commands;

public record CreateInitialAdminCommand(string Name, string Pin) : IRequest<CreateInitialAdminResponse>;
public record CreateInitialAdminResponse(int CashierId, string Name);

public class CreateInitialAdminValidator : AbstractValidator<CreateInitialAdminCommand>
{
    public CreateInitialAdminValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MinimumLength(2).MaximumLength(100);
        // For example, "1234" and "123456" pass, while "123" and "12a4" fail.
        RuleFor(x => x.Pin).NotEmpty().Matches(@"^\d{4,6}$").WithMessage("PIN must be 4-6 digits");
    }
}

public class CreateInitialAdminHandler : IRequestHandler<CreateInitialAdminCommand, CreateInitialAdminResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IPinHasher _pinHasher;

    public CreateInitialAdminHandler(IJalteTiaDbContext dbContext, IPinHasher pinHasher)
    {
        _dbContext = dbContext;
        _pinHasher = pinHasher;
    }

    public async Task<CreateInitialAdminResponse> Handle(CreateInitialAdminCommand command, CancellationToken cancellationToken)
    {
        // The query checks role only, so an inactive admin also blocks creation.
        var hasAdmin = await _dbContext.Cashiers.AnyAsync(c => c.Role == CashierRole.Admin, cancellationToken);
        if (hasAdmin)
        {
            throw new InvalidOperationException("An admin account already exists");
        }

        var admin = new Cashier
        {
            Name = command.Name!,
            PinHash = _pinHasher.Hash(command.Pin!),
            Role = CashierRole.Admin,
            IsActive = true,
            CreatedAt = DateTime.UtcNow
        };

        _dbContext.Cashiers.Add(admin);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // Id is read after saving, so a store-generated key is set by then.
        return new CreateInitialAdminResponse(admin.Id, admin.Name);
    }
}
