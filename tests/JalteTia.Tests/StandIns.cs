using System.Net;
using System.Net.Sockets;
using System.Reflection;
using JalteTia.Application.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Tests;

/// <summary>
/// Starts the stubs/ stand-ins once per test run, in this process, on free loopback ports:
/// the SDC fiscal device, the printer + SMTP listener writing each job and mail to a file, and the
/// sync back office.
/// </summary>
public static class StandIns
{
    private static readonly Lazy<int> SdcLazy = new(() =>
    {
        var port = FreePort();
        Start("SdcStandIn", "--urls", $"http://127.0.0.1:{port}");
        WaitForPort(port);
        return port;
    });

    private static readonly Lazy<(string OutDir, int PrinterPort, int KitchenPort, int SmtpPort)> PrinterLazy = new(() =>
    {
        var outDir = Path.Combine(Path.GetTempPath(), "jaltetia-standin", Guid.NewGuid().ToString("N"));
        int printer = FreePort(), kitchen = FreePort(), smtp = FreePort();
        Start("PrinterStandIn", "--out", outDir, "--smtp", smtp.ToString(), printer.ToString(), kitchen.ToString());
        WaitForPort(printer);
        WaitForPort(smtp);
        return (outDir, printer, kitchen, smtp);
    });

    /// <summary>The registration code the sync back office stand-in is started with.</summary>
    public const string SyncCode = "ABC-123-XYZ";

    private static readonly Lazy<int> SyncLazy = new(() =>
    {
        var port = FreePort();
        var backups = Path.Combine(Path.GetTempPath(), "jaltetia-standin", Guid.NewGuid().ToString("N"), "sync-backups");
        Start("SyncStandIn", "--urls", $"http://127.0.0.1:{port}", "--code", SyncCode, "--out", backups);
        WaitForPort(port);
        return port;
    });

    public static int SdcPort => SdcLazy.Value;
    public static int SyncPort => SyncLazy.Value;
    public static string PrinterOutDir => PrinterLazy.Value.OutDir;
    public static int PrinterPort => PrinterLazy.Value.PrinterPort;
    public static int KitchenPort => PrinterLazy.Value.KitchenPort;
    public static int SmtpPort => PrinterLazy.Value.SmtpPort;

    /// <summary>Files the printer stand-in wrote for jobs received on <paramref name="port"/>.</summary>
    public static string[] PrinterJobs(int port)
    {
        var dir = Path.Combine(PrinterOutDir, $"printer-{port}");
        return Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f).ToArray() : [];
    }

    public static string[] Mails()
    {
        var dir = Path.Combine(PrinterOutDir, "mail");
        return Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f).ToArray() : [];
    }

    /// <summary>Waits until the stand-in has written more than <paramref name="before"/> files.</summary>
    public static async Task<string[]> WaitForFiles(Func<string[]> files, int before)
    {
        for (var i = 0; i < 100 && files().Length <= before; i++) await Task.Delay(100);
        await Task.Delay(200);
        return files();
    }

    /// <summary>Points the program's host settings at the stand-ins, as the first-run setup does.</summary>
    public static async Task PointAtStandIns(this TestHost host, bool printers = false)
    {
        using var scope = host.Services.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        await settings.SetAsync(SettingKeys.SdcHost, "127.0.0.1");
        await settings.SetAsync(SettingKeys.SdcPort, SdcPort.ToString());
        if (!printers) return;
        await settings.SetAsync("Printer.ConnectionType", "Network");
        await settings.SetAsync("Printer.Address", $"127.0.0.1:{PrinterPort}");
        await settings.SetAsync("Email.SmtpHost", "127.0.0.1");
        await settings.SetAsync("Email.SmtpPort", SmtpPort.ToString());
        await settings.SetAsync("Email.SmtpUseSsl", "false");
        await settings.SetAsync("Email.FromAddress", "pos@localhost");
    }

    private static void Start(string assemblyName, params string[] args)
    {
        var entry = Assembly.Load(assemblyName).EntryPoint!;
        var thread = new Thread(() => entry.Invoke(null, [args])) { IsBackground = true, Name = assemblyName };
        thread.Start();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void WaitForPort(int port)
    {
        for (var i = 0; i < 200; i++)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException($"stand-in on port {port} did not start");
    }
}
