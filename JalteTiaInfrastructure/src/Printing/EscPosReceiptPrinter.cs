using System.Net.Sockets;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;

namespace JalteTia.Infrastructure.Printing;

/// <summary>
/// Sends the fiscal receipt to a thermal printer (ESC/P). Reads the printer connection settings at call
/// time, so a config change takes effect without restarting. Returns false when no printer address is
/// configured or when connecting/sending fails.
/// </summary>
public class EscPosReceiptPrinter
{
    private readonly ISettingsService _settingsService;

    public EscPosReceiptPrinter(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>True if a printer address is configured.</summary>
    public bool IsAvailable => !string.IsNullOrWhiteSpace(_settingsService.GetAsync("Printer.Address").GetAwaiter().GetResult());

    public async Task<bool> PrintAsync(ThermalReceiptData data)
    {
        var connectionType = await _settingsService.GetAsync("Printer.ConnectionType", "Network");
        var address = await _settingsService.GetAsync("Printer.Address");
        if (string.IsNullOrWhiteSpace(address))
            return false;

        try
        {
            return PrintViaEscPos(connectionType ?? "Network", address, data);
        }
        catch
        {
            // ESC/P path not available—return false to indicate printer unavailable
            return false;
        }
    }

    private static bool PrintViaEscPos(string connectionType, string address, ThermalReceiptData data)
    {
        // Select printer type based on connection type; disposed on every exit, a throwing write
        // included.
        using BasePrinter printer = connectionType == "USB"
            ? new SerialPrinter(address, 115200) // USB/Serial: address is COM port (e.g., "COM4")
            : CreateNetworkPrinter(address);  // Network/Bluetooth: address is "IP:port"

        var emitter = new EPSON();
        var hasQr = !string.IsNullOrEmpty(data.QRCodeBase64);
        // Fiscal QR between header and footer on 80mm/58mm
        var split = Application.Common.Helpers.JournalLayout.SplitAtMarker(data.Journal);
        var commands = new List<byte[]>
        {
            emitter.Initialize(),
            emitter.LeftAlign(),
            emitter.PrintLine(hasQr ? split.Head : data.Journal)
        };
        if (hasQr)
        {
            // Throws FormatException on malformed base64; PrintAsync catches it and reports the
            // printer as unavailable.
            var qrBytes = Convert.FromBase64String(data.QRCodeBase64!);
            commands.Add(emitter.PrintLine(string.Empty));
            commands.Add(emitter.CenterAlign());
            commands.Add(emitter.PrintImage(qrBytes, true, false, -1, 1));
            commands.Add(emitter.LeftAlign());
            if (!string.IsNullOrEmpty(split.Tail))
            {
                commands.Add(emitter.PrintLine(string.Empty));
                commands.Add(emitter.PrintLine(split.Tail));
            }
        }

        commands.Add(emitter.FeedLines(3));
        commands.Add(emitter.FullCut());

        foreach (var cmd in commands)
            printer.Write(cmd);

        // Flush: give printer time to receive data before process exits
        Task.Delay(500).GetAwaiter().GetResult();

        return true;
    }

    /// <summary>Also opens the cash drawer's printer (CashDrawerService).</summary>
    internal static NetworkPrinter CreateNetworkPrinter(string address, string printerName = "Receipt")
    {
        // address is "IP:port" (e.g., "192.168.1.100:9100")
        // NetworkPrinter settings need a NetworkPrinterSettings object
        var parts = address.Split(':');
        var ip = parts[0];
        var port = parts.Length > 1 && int.TryParse(parts[1], out var p) ? p : 9100;
        var settings = new NetworkPrinterSettings
        {
            PrinterName = printerName,
            ConnectionString = $"{ip}:{port}"
        };
        return new NetworkPrinter(settings);
    }
}
