using MediatR;

namespace JalteTia.Application.Inventory.Commands;

/// <summary>
/// Record equality compares Items by list reference, not by contents.
/// </summary>
public record ApplyStockTakeCommand(
    List<StockTakeCountInput> Items,
    int CashierId
) : IRequest<int>;

/// <summary>
/// One counted product of a stock take.
/// </summary>
public record StockTakeCountInput(int ProductId, decimal CountedQty);
