/*
 * Checks an UpdateRoomPositionCommand before it runs: RoomId, W and H must each be above zero.
 */
using FluentValidation;

namespace JalteTia.Application.Hotel.Commands;

public class UpdateRoomPositionValidator : AbstractValidator<UpdateRoomPositionCommand>
{
    public UpdateRoomPositionValidator()
    {
        RuleFor(x => x.RoomId).GreaterThan(0);
        RuleFor(x => x.W).GreaterThan(0);
        RuleFor(x => x.H).GreaterThan(0);
    }
}
