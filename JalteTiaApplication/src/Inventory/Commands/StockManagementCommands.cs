using System.Collections.Generic;
using MediatR;

namespace JalteTia.Application.Inventory.Commands;

// ----------------------- Receive Goods (PO) -----------------------

public record POLineInput(
    int ProductId,
    decimal OrderedQty,
    decimal UnitCost
);

/// <summary>
/// Returns no value; CashierId records who took delivery.
/// </summary>
public record ReceiveGoodsCommand(
    int PurchaseOrderId,
    List<ReceivedLineInput> ReceivedLines,
    int CashierId
) : IRequest;

/// <summary>
/// Refers to a purchase order line, not a product.
/// </summary>
public record ReceivedLineInput(
    int PurchaseOrderLineId,
    decimal ReceivedQty
);

// ----------------------- Stock Take -----------------------
public record StartStockTakeCommand() : IRequest<List<StockTakeItem>>;

/// <summary>
/// One line of the count sheet: the expected quantity, the count (0 until entered) and the stock
/// the sheet started from.
/// </summary>
public record StockTakeItem(int ProductId, string ProductName, int ExpectedQty, int CountedQty, int CurrentStock);
