/*
 * Request sent through MediatR to add one adjustment line to a folio, with cashier, manager and
 * shift ids; it is answered with AddFolioAdjustmentResponse.
 */
using MediatR;

namespace JalteTia.Application.Hotel.Folio.Commands;

public record AddFolioAdjustmentCommand(
    int FolioId,
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    string TaxLabel,
    string Reason,
    int OperatorCashierId,
    int ManagerCashierId,
    string ManagerName,
    int ShiftId) : IRequest<AddFolioAdjustmentResponse>;
