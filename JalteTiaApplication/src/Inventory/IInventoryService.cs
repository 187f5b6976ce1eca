/*
 * Declares stock changes tied to sales, refunds and wasted orders; each call takes the cashier id
 * and a cancellation token.
 */
namespace JalteTia.Application.Inventory;

public interface IInventoryService
{
    Task DeductStockForSaleAsync(int saleId, int cashierId, CancellationToken cancellationToken = default);
    Task ReturnStockForRefundAsync(int originalSaleId, int refundSaleId, int cashierId, CancellationToken cancellationToken = default);
    Task RecordWasteAsync(int orderId, int cashierId, CancellationToken cancellationToken = default);
}
