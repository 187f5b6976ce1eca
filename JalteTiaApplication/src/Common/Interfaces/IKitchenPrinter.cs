/*
 * Sends one order's list of new items to a kitchen printer.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface IKitchenPrinter
{
    Task PrintNewItemsAsync(int orderId, List<KitchenPrintItem> items);
}
