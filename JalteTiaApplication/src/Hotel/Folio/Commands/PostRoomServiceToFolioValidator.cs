/*
 * Rejects a room-service posting unless the folio, cashier and shift ids are positive and there is
 * at least one line, each priced above zero with a description of at most 200 characters.
 */
using FluentValidation;

namespace JalteTia.Application.Hotel.Folio.Commands;

public class PostRoomServiceToFolioValidator : AbstractValidator<PostRoomServiceToFolioCommand>
{
    public PostRoomServiceToFolioValidator()
    {
        RuleFor(x => x.FolioId).GreaterThan(0);
        RuleFor(x => x.Lines).NotEmpty();
        RuleForEach(x => x.Lines).ChildRules(l =>
        {
            l.RuleFor(x => x.Amount).GreaterThan(0);
            l.RuleFor(x => x.Description).MaximumLength(200);
        });
        RuleFor(x => x.CashierId).GreaterThan(0);
        RuleFor(x => x.ShiftId).GreaterThan(0);
    }
}
