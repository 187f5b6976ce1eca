/*
 * Defines a MediatR request that posts room service lines to a folio, with an optional source
 * order, cashier and shift, and a reply holding a stay id and line count.
 */
using FluentValidation;
using MediatR;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;

namespace JalteTia.Application.Hotel.Folio.Commands;

// ── Command ──
public record PostRoomServiceToFolioCommand(
    int FolioId,
    IReadOnlyList<RoomServiceLine> Lines,
    int? SourceOrderId,
    int CashierId,
    int ShiftId) : IRequest<PostRoomServiceToFolioResponse>;

public record PostRoomServiceToFolioResponse(int StayId, int LineCount);

public record RoomServiceLine(int? ProductId, string Description, decimal UnitPrice, decimal Quantity, string TaxLabel)
{
    /// <summary>
    /// Computed on each read without rounding, e.g. 12.50 × 2 = 25.00.
    /// </summary>
    public decimal Amount => UnitPrice * Quantity;
}
