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
