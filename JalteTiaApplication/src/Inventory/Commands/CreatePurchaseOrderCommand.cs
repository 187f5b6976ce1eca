using JalteTia.Application.Common;
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Inventory.Commands
{
    // ─────────────────────────────────────────────
    // CREATE PURCHASE ORDER
    // ─────────────────────────────────────────────
    public record CreatePurchaseOrderCommand(
        int              SupplierId,
        List<POLineInput> Lines,
        string?          Notes,
        int              CreatedById
    ) : IRequest<CreatePurchaseOrderResponse>;

    public record CreatePurchaseOrderResponse(int PurchaseOrderId);
}
