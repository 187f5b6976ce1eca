using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Infrastructure.Printing;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Infrastructure.Hardware;

/// <summary>
/// Opens the cash drawer with the ESC/POS drawer pulse, as "Hardware.CashDrawerMode" says:
/// "ViaPrinter" sends it to the receipt printer ("Printer.ConnectionType" / "Printer.Address"),
/// "DirectSerial" to the COM port in "Hardware.CashDrawerSerialPort", and "Disabled" (the default)
/// sends nothing. Settings are read per call from a new scope, since this is a singleton and the
/// settings service is scoped. KickAsync returns false rather than throwing.
/// </summary>
public class CashDrawerService : ICashDrawer
{
    private readonly IServiceScopeFactory _scopeFactory;

    public CashDrawerService(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public bool IsAvailable => GetModeAsync().GetAwaiter().GetResult() is "ViaPrinter" or "DirectSerial";

    public Task<bool> KickAsync() => Task.Run(async () =>
    {
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            var mode = await settings.GetAsync("Hardware.CashDrawerMode", "Disabled");

            BasePrinter? printer = null;
            if (mode == "ViaPrinter")
            {
                var connectionType = await settings.GetAsync("Printer.ConnectionType", "Network");
                var address = await settings.GetAsync("Printer.Address");
                // A Windows driver printer takes no raw ESC/POS bytes.
                if (string.IsNullOrWhiteSpace(address) || connectionType == "Windows")
                    return false;
                printer = connectionType == "USB"
                    ? new SerialPrinter(address, 115200)
                    : EscPosReceiptPrinter.CreateNetworkPrinter(address, "CashDrawer");
            }
            else if (mode == "DirectSerial")
            {
                var port = await settings.GetAsync("Hardware.CashDrawerSerialPort");
                if (string.IsNullOrWhiteSpace(port))
                    return false;
                // 9600 baud: the usual rate of serial drawer openers.
                printer = new SerialPrinter(port, 9600);
            }

            if (printer is null)
                return false;

            using (printer)
                printer.Write(new EPSON().CashDrawerOpenPin2());
            return true;
        }
        catch
        {
            return false;
        }
    });

    private async Task<string?> GetModeAsync()
    {
        using var scope = _scopeFactory.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        return await settings.GetAsync("Hardware.CashDrawerMode", "Disabled");
    }
}
