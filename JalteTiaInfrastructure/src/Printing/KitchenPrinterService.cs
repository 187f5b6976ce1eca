using System.Text.Json;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using JalteTia.Application.Common.Interfaces;
using Microsoft.Extensions.Logging;

namespace JalteTia.Infrastructure.Printing;

/// <summary>
/// Kitchen print routing. Items are grouped by their product's kitchen station; each station is
/// routed to a printer via the "Kitchen.StationPrinterMap" JSON ({"station":"address"}).
///
/// Every ticket is logged — at information level for a station that has an entry in the map, as a
/// warning for a station that has none. A mapped ticket then goes to the station's ESC/POS printer
/// ("Network|IP:port", the port defaulting to 9100, or "USB|COMx"); a "Windows" entry is only logged.
/// A send that fails throws, so the caller leaves the items marked unprinted.
/// </summary>
public class KitchenPrinterService : IKitchenPrinter
{
    private readonly ISettingsService _settingsService;
    private readonly ILogger<KitchenPrinterService> _logger;

    public KitchenPrinterService(ISettingsService settingsService, ILogger<KitchenPrinterService> logger)
    {
        _settingsService = settingsService;
        _logger = logger;
    }

    public async Task PrintNewItemsAsync(int orderId, List<KitchenPrintItem> items)
    {
        if (items.Count == 0)
            return;

        var mapJson = await _settingsService.GetAsync("Kitchen.StationPrinterMap");
        var printerMap = new Dictionary<string, string>();

        if (!string.IsNullOrEmpty(mapJson))
            printerMap = JsonSerializer.Deserialize<Dictionary<string, string>>(mapJson) ?? new();

        // Items with no station are grouped under "Kitchen", so a map entry keyed "Kitchen" covers
        // them.
        var byStation = items.GroupBy(i => i.PreparationStation ?? "Kitchen").ToList();

        foreach (var group in byStation)
        {
            var station = group.Key;

            var mapped = printerMap.GetValueOrDefault(station);
            var address = mapped is not null && mapped.Contains('|') ? mapped.Substring(mapped.IndexOf('|') + 1) : mapped;
            // The first item's table name labels the whole station ticket; items are assumed to
            // share one table.
            var tableName = group.First().TableName;
            var ticket = BuildTicket(tableName, station, group.ToList());

            if (address is not null)
            {
                _logger.LogInformation("Kitchen print to {Station} ({Address}): Order {OrderId}\n{Ticket}", station, address, orderId, ticket);
                var type = mapped!.Contains('|') ? mapped[..mapped.IndexOf('|')] : "Network";
                if (type != "Windows")
                    await Task.Run(() => SendToPrinter(type, address, station, ticket));
            }
            else
            {
                _logger.LogWarning("No printer mapped for station {Station}. Order {OrderId} ticket:\n{Ticket}", station, orderId, ticket);
            }
        }
    }

    private static void SendToPrinter(string type, string address, string station, string ticket)
    {
        var emitter = new EPSON();
        using BasePrinter printer = type == "USB"
            ? new SerialPrinter(address, 115200)
            : new NetworkPrinter(new NetworkPrinterSettings
            {
                PrinterName = station,
                ConnectionString = address.Contains(':') ? address : $"{address}:9100",
            });
        foreach (var command in new[] { emitter.Initialize(), emitter.PrintLine(ticket), emitter.FeedLines(3), emitter.FullCut() })
            printer.Write(command);
    }

    private static string BuildTicket(string tableName, string station, List<KitchenPrintItem> items)
    {
        var lines = new List<string>
        {
            $"  {tableName.ToUpperInvariant()}",
            "  " + new string('-', 24)
        };
        foreach (var item in items)
        {
            lines.Add($"  {item.Quantity}x {item.ProductName}");
            if (!string.IsNullOrEmpty(item.Notes))
                lines.Add($"     {item.Notes}");
        }

        lines.Add("  " + new string('-', 24));
        // Uses local server time, not the order time, so a reprint shows when it was logged.
        lines.Add($"  {DateTime.Now:HH:mm}  {station}");
        return string.Join("\n", lines);
    }
}
