// Stand-in replacement for the unserved ESCPOS_NET package (stubs/ESCPOS_NET): printers that
// pass ESC/POS bytes on unchanged over TCP, a serial port or a file.
using System.IO.Ports;
using System.Net.Sockets;

namespace ESCPOS_NET;

/// <summary>A connection to a printer: every Write goes out as it is.</summary>
public abstract class BasePrinter : IDisposable
{
    protected abstract Stream Stream { get; }

    public virtual void Write(byte[] bytes)
    {
        Stream.Write(bytes, 0, bytes.Length);
        Stream.Flush();
    }

    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}

public sealed class NetworkPrinterSettings
{
    public string? PrinterName { get; set; }

    /// <summary>"host:port".</summary>
    public string? ConnectionString { get; set; }
}

/// <summary>Raw TCP (port 9100 style). Connects on the first write, within 5 seconds.</summary>
public sealed class NetworkPrinter : BasePrinter
{
    private readonly string _host;
    private readonly int _port;
    private TcpClient? _client;
    private NetworkStream? _stream;

    public NetworkPrinter(NetworkPrinterSettings settings)
    {
        var address = settings.ConnectionString
            ?? throw new ArgumentException("ConnectionString is required.", nameof(settings));
        var colon = address.LastIndexOf(':');
        if (colon <= 0 || !int.TryParse(address[(colon + 1)..], out _port))
            throw new ArgumentException($"ConnectionString '{address}' is not host:port.", nameof(settings));
        _host = address[..colon];
    }

    protected override Stream Stream
    {
        get
        {
            if (_stream is null)
            {
                _client = new TcpClient();
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                _client.ConnectAsync(_host, _port, timeout.Token).AsTask().GetAwaiter().GetResult();
                _stream = _client.GetStream();
            }
            return _stream;
        }
    }

    public override void Dispose()
    {
        try
        {
            _client?.Client.Shutdown(SocketShutdown.Send);
        }
        catch (SocketException)
        {
        }
        _stream?.Dispose();
        _client?.Dispose();
        base.Dispose();
    }
}

/// <summary>A serial (or USB virtual COM) port, 8N1.</summary>
public sealed class SerialPrinter : BasePrinter
{
    private readonly SerialPort _port;

    public SerialPrinter(string portName, int baudRate)
    {
        _port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
    }

    protected override Stream Stream
    {
        get
        {
            if (!_port.IsOpen)
                _port.Open();
            return _port.BaseStream;
        }
    }

    public override void Dispose()
    {
        _port.Dispose();
        base.Dispose();
    }
}

/// <summary>A file or device path (e.g. /dev/usb/lp0); bytes are appended.</summary>
public sealed class FilePrinter : BasePrinter
{
    private readonly string _path;
    private FileStream? _file;

    public FilePrinter(string filePath)
    {
        _path = filePath;
    }

    protected override Stream Stream
    {
        get
        {
            if (_file is null)
            {
                _file = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.Write);
                if (_file.CanSeek)
                    _file.Seek(0, SeekOrigin.End);
            }
            return _file;
        }
    }

    public override void Dispose()
    {
        _file?.Dispose();
        base.Dispose();
    }
}
