using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;

namespace JalteTia.Infrastructure.Printing;

/// <summary>
/// Sends the thermal receipt to the printer that "Printer.ConnectionType" names: "Windows" goes to
/// the installed driver printer, anything else ("Network", "USB") to the ESC/POS printer. The
/// setting is read on every call, so a change takes effect without a restart.
/// </summary>
public class ReceiptPrinterDispatcher : IReceiptPrinter
{
    private readonly ISettingsService _settingsService;
    private readonly EscPosReceiptPrinter _escPosPrinter;
    private readonly IWindowsDriverReceiptPrinter _windowsPrinter;

    public ReceiptPrinterDispatcher(
        ISettingsService settingsService,
        EscPosReceiptPrinter escPosPrinter,
        IWindowsDriverReceiptPrinter windowsPrinter)
    {
        _settingsService = settingsService;
        _escPosPrinter = escPosPrinter;
        _windowsPrinter = windowsPrinter;
    }

    /// <summary>Blocks on the settings read, as both printers' own IsAvailable do.</summary>
    public bool IsAvailable => UsesWindowsDriverAsync().GetAwaiter().GetResult()
        ? _windowsPrinter.IsAvailable
        : _escPosPrinter.IsAvailable;

    public async Task<bool> PrintThermalAsync(ThermalReceiptData data)
    {
        return await UsesWindowsDriverAsync()
            ? await _windowsPrinter.PrintAsync(data)
            : await _escPosPrinter.PrintAsync(data);
    }

    private async Task<bool> UsesWindowsDriverAsync() =>
        await _settingsService.GetAsync("Printer.ConnectionType", "Network") == "Windows";
}
