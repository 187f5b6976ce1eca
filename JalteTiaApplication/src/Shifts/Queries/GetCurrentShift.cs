/*
 * Finds the cashier's open shift through MediatR and maps it to a DTO of id, opening time and
 * opening float, or returns null when none is open.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Shifts.Queries;

/// <summary>Returns the open shift for the given cashier, or null if none.</summary>
public record GetCurrentShiftQuery(int CashierId) : IRequest<CurrentShiftDto?>;

public class GetCurrentShiftHandler : IRequestHandler<GetCurrentShiftQuery, CurrentShiftDto?>
{
    private readonly IJalteTiaDbContext _db;

    public GetCurrentShiftHandler(IJalteTiaDbContext dbContext) => _db = dbContext;

    public async Task<CurrentShiftDto?> Handle(GetCurrentShiftQuery query, CancellationToken cancellationToken)
    {
        // Without an ordering, if several open shifts match, which one is returned is not
        // specified.
        var shift = await _db.Shifts
            .FirstOrDefaultAsync(s =>
                s.CashierId == query.CashierId &&
                s.Status == ShiftStatus.Open,
                cancellationToken);

        // No match yields null rather than an exception.
        return shift is null ? null : new CurrentShiftDto(shift.Id, shift.OpenedAt, shift.OpeningFloat);
    }
}
