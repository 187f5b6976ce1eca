/*
 * Reports whether the printer can be used and prints thermal receipt data, returning a success
 * flag.
 */
using JalteTia.Application.Common.Models.Receipts;

namespace JalteTia.Application.Common.Interfaces;

public interface IWindowsDriverReceiptPrinter
{
    bool IsAvailable { get; }
    Task<bool> PrintAsync(ThermalReceiptData data);
}
