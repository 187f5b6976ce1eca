/*
 * Lays out a floor's active rooms on a grid of equal cells. Rooms are sorted by Number, filled
 * left to right into rows of ColumnsPerRow, given positions and sizes, and saved together, after
 * which an audit entry records the floor, column count and row count.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using FluentValidation;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Hotel.Commands;

public record AutoArrangeFloorCommand(int FloorId, int ColumnsPerRow, double StartX, double StartY, double RoomWidth, double RoomHeight, double Gap, int CashierId) : IRequest<Unit>;

public sealed class AutoArrangeFloorHandler(IJalteTiaDbContext db, IAuditLogger audit) : IRequestHandler<AutoArrangeFloorCommand, Unit>
{
    public async Task<Unit> Handle(AutoArrangeFloorCommand command, CancellationToken cancellationToken)
    {
        // Rooms ordered by Number
        var dto = await db.Rooms.Where(r => r.FloorId == command.FloorId && r.IsActive).OrderBy(r => r.Number).ToListAsync(cancellationToken);

        int i = 0;
        // One timestamp is shared by every room in the batch.
        var now = DateTime.UtcNow;
        foreach (var r in dto)
        {
            // Example: with ColumnsPerRow 3, the fifth room (i = 4) lands at column 1, row 1.
            int col = i % command.ColumnsPerRow;
            int row = i / command.ColumnsPerRow;
            // Cells step by size plus gap: StartX 0, width 100, gap 10 puts column 1 at 110.
            r.PositionX = command.StartX + col * (command.RoomWidth + command.Gap);
            r.PositionY = command.StartY + row * (command.RoomHeight + command.Gap);
            r.Width = command.RoomWidth;
            r.Height = command.RoomHeight;
            r.UpdatedAt = now;
            i++;
        }

        await db.SaveChangesAsync(cancellationToken);

        // Here i equals the room count, so 7 rooms over 3 columns gives 3 rows, and no rooms gives
        // 0.
        int rows = (int)Math.Ceiling((double)i / command.ColumnsPerRow);
        await audit.LogAsync(command.CashierId, "auto_arrange_floor", "room", command.FloorId.ToString(),
            null, new { command.FloorId, command.ColumnsPerRow, Rows = rows });

        return Unit.Value;
    }
}

public class AutoArrangeFloorValidator : AbstractValidator<AutoArrangeFloorCommand>
{
    public AutoArrangeFloorValidator()
    {
        RuleFor(x => x.FloorId).GreaterThan(0);
        // The handler divides and takes the remainder by this value, so it must be at least 1.
        RuleFor(x => x.ColumnsPerRow).GreaterThanOrEqualTo(1);
        RuleFor(x => x.RoomWidth).GreaterThan(0);
        RuleFor(x => x.RoomHeight).GreaterThan(0);
        RuleFor(x => x.Gap).GreaterThanOrEqualTo(0);
    }
}
