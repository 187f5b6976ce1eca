/*
 * Prints thermal receipt data asynchronously with a bool result, and exposes an availability flag.
 */
using JalteTia.Application.Common.Models.Receipts;

namespace JalteTia.Application.Common.Interfaces;

public interface IReceiptPrinter
{
    Task<bool> PrintThermalAsync(ThermalReceiptData data);
    bool IsAvailable { get; }
}
