// Stand-in for hosts that can't be had here (stubs/PrinterStandIn): ESC/POS network printers and
// an SMTP server, on loopback. Every printer job and every mail is written to its own file.
//
//   dotnet run --project stubs/PrinterStandIn -- [--out DIR] [--smtp PORT] PRINTERPORT...
//
// A printer job is what one TCP connection sends until it closes (or falls silent for 3 s):
//   DIR/printer-PORT/job-<time>-<n>.bin  (the raw ESC/POS bytes)
// A mail is the message as received over SMTP:
//   DIR/mail/mail-<time>-<n>.eml
// Each saved file is also reported on standard output, one line each.
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

var outDir = Path.GetFullPath("standin-output");
int? smtpPort = null;
var printerPorts = new List<int>();
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--out":
            outDir = Path.GetFullPath(args[++i]);
            break;
        case "--smtp":
            smtpPort = int.Parse(args[++i]);
            break;
        default:
            printerPorts.Add(int.Parse(args[i]));
            break;
    }
}

if (printerPorts.Count == 0 && smtpPort is null)
{
    Console.Error.WriteLine("usage: PrinterStandIn [--out DIR] [--smtp PORT] PRINTERPORT...");
    return 2;
}

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Cancel();

var tasks = printerPorts.Select(port => PrinterListener.RunAsync(port, outDir, stop.Token)).ToList();

if (smtpPort is { } port)
{
    var options = new SmtpServerOptionsBuilder()
        .ServerName("localhost")
        .Endpoint(b => b
            .Endpoint(new IPEndPoint(IPAddress.Loopback, port))
            .AllowUnsecureAuthentication(true)
            .AuthenticationRequired(false))
        .Build();
    var services = new ServiceProvider();
    services.Add(new FileMessageStore(Path.Combine(outDir, "mail")));
    services.Add(new AnyUserAuthenticator());
    tasks.Add(new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token));
    Console.WriteLine($"smtp listening on 127.0.0.1:{port}");
}

try
{
    await Task.WhenAll(tasks);
}
catch (OperationCanceledException)
{
}
return 0;

static class PrinterListener
{
    private static int _sequence;

    public static async Task RunAsync(int port, string outDir, CancellationToken ct)
    {
        var folder = Path.Combine(outDir, $"printer-{port}");
        Directory.CreateDirectory(folder);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"printer listening on 127.0.0.1:{port}");
        try
        {
            while (!ct.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(ct);
                _ = Task.Run(() => ReceiveJobAsync(client, port, folder, ct), ct);
            }
        }
        finally
        {
            listener.Stop();
        }
    }

    private static async Task ReceiveJobAsync(TcpClient client, int port, string folder, CancellationToken ct)
    {
        using var _ = client;
        var job = new MemoryStream();
        var buffer = new byte[8192];
        var stream = client.GetStream();
        try
        {
            while (true)
            {
                using var silence = CancellationTokenSource.CreateLinkedTokenSource(ct);
                silence.CancelAfter(TimeSpan.FromSeconds(3));
                var read = await stream.ReadAsync(buffer, silence.Token);
                if (read == 0)
                    break;
                job.Write(buffer, 0, read);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (IOException)
        {
        }

        if (job.Length == 0)
            return;
        var path = Path.Combine(folder, $"job-{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref _sequence)}.bin");
        await File.WriteAllBytesAsync(path, job.ToArray(), CancellationToken.None);
        Console.WriteLine($"printer {port}: {job.Length} bytes -> {path}");
    }
}

sealed class FileMessageStore(string folder) : MessageStore
{
    private int _sequence;

    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
        ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, $"mail-{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref _sequence)}.eml");
        await File.WriteAllBytesAsync(path, buffer.ToArray(), cancellationToken);
        Console.WriteLine($"smtp: {buffer.Length} bytes -> {path}");
        return SmtpResponse.Ok;
    }
}

/// <summary>Accepts any user name and password, so a configured SMTP login works against the stand-in.</summary>
sealed class AnyUserAuthenticator : IUserAuthenticator
{
    public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken) =>
        Task.FromResult(true);
}
