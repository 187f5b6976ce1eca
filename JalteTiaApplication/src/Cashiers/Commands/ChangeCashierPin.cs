/*
 * Sets a new PIN for a cashier by storing only its hash on the cashier record, and returns false
 * if no cashier has that id. The validator holds the format rules (four to eight digits), so the
 * handler itself doesn't check the PIN's format.
 */
using JalteTia.Application.Common.Interfaces;
using FluentValidation;
using MediatR;

namespace JalteTia.Application.Cashiers.Commands;

public record ChangeCashierPinCommand(int CashierId, string NewPin) : IRequest<bool>;

public class ChangeCashierPinValidator : AbstractValidator<ChangeCashierPinCommand>
{
    public ChangeCashierPinValidator()
    {
        // For example "0123" passes, while "12a4" and "123" fail. The custom message is attached
        // only to the digits-only rule; the other rules keep their default messages.
        RuleFor(x => x.NewPin)
            .NotEmpty()
            .MinimumLength(4)
            .MaximumLength(8)
            .Matches(@"^\d+$")
            .WithMessage("PIN must contain only digits");
    }
}

public class ChangeCashierPinHandler : IRequestHandler<ChangeCashierPinCommand, bool>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IPinHasher _pinHasher;

    public ChangeCashierPinHandler(IJalteTiaDbContext dbContext, IPinHasher pinHasher)
    {
        _dbContext = dbContext;
        _pinHasher = pinHasher;
    }

    public async Task<bool> Handle(ChangeCashierPinCommand command, CancellationToken cancellationToken)
    {
        var cashier = await _dbContext.Cashiers.FindAsync(new object[] { command.CashierId }, cancellationToken);
        if (cashier is null)
            return false;

        // Only the hash is assigned, so the plain PIN is never written to the entity.
        cashier.PinHash = _pinHasher.Hash(command.NewPin);
        await _dbContext.SaveChangesAsync(cancellationToken);
        return true;
    }
}
