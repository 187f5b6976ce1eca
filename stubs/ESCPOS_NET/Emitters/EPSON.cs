// Stand-in replacement for the unserved ESCPOS_NET package (stubs/ESCPOS_NET): an emitter of
// Epson ESC/POS command bytes.
using System.Text;
using SkiaSharp;

namespace ESCPOS_NET.Emitters;

/// <summary>Each method returns the bytes of one ESC/POS command, to pass to a printer's Write.</summary>
public class EPSON
{
    private const byte Esc = 0x1B;
    private const byte Gs = 0x1D;
    private const byte Lf = 0x0A;

    // ESC t n code tables: WPC1250 (Central European Latin) and WPC1251 (Cyrillic).
    private const byte CodeTable1250 = 45;
    private const byte CodeTable1251 = 46;

    static EPSON()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>ESC @: clears the buffer and resets the modes.</summary>
    public byte[] Initialize() => [Esc, (byte)'@'];

    /// <summary>ESC a 0.</summary>
    public byte[] LeftAlign() => [Esc, (byte)'a', 0];

    /// <summary>ESC a 1.</summary>
    public byte[] CenterAlign() => [Esc, (byte)'a', 1];

    /// <summary>
    /// The text and a line feed. ASCII lines go as they are; a line with other letters first selects
    /// a code table with ESC t (WPC1251 when it has Cyrillic letters, else WPC1250 for Latin letters
    /// such as č ć đ š ž) and is encoded in that code page.
    /// </summary>
    public byte[] PrintLine(string line)
    {
        var bytes = new List<byte>();
        var lines = (line ?? string.Empty).Replace("\r\n", "\n").Split('\n');
        for (var i = 0; i < lines.Length; i++)
        {
            var text = lines[i];
            if (text.Any(c => c > 0x7F))
            {
                var cyrillic = text.Any(c => c is >= '\u0400' and <= '\u04FF');
                bytes.AddRange([Esc, (byte)'t', cyrillic ? CodeTable1251 : CodeTable1250]);
                bytes.AddRange(Encoding.GetEncoding(cyrillic ? 1251 : 1250).GetBytes(text));
            }
            else
            {
                bytes.AddRange(Encoding.ASCII.GetBytes(text));
            }
            if (i < lines.Length - 1)
                bytes.Add(Lf);
        }
        bytes.Add(Lf);
        return bytes.ToArray();
    }

    /// <summary>ESC d n: prints the buffer and feeds n lines.</summary>
    public byte[] FeedLines(int lineCount) => [Esc, (byte)'d', (byte)Math.Clamp(lineCount, 0, 255)];

    /// <summary>GS V 0: full cut.</summary>
    public byte[] FullCut() => [Gs, (byte)'V', 0];

    /// <summary>ESC p 0 25 250: a 50 ms / 500 ms pulse on drawer kick-out pin 2.</summary>
    public byte[] CashDrawerOpenPin2() => [Esc, (byte)'p', 0, 25, 250];

    /// <summary>
    /// A GIF, PNG, JPEG or BMP image as a black-and-white raster (dark pixels print). One image
    /// pixel is one printer dot; with <paramref name="isHiDPI"/> false each pixel is printed at
    /// double width and height. <paramref name="maxWidth"/> &gt; 0 scales wider images down to that
    /// many dots. Legacy mode sends GS v 0; otherwise the image goes to the graphics buffer and is
    /// printed with GS ( L (GS 8 L when it is large) in colour <paramref name="color"/> (1-4).
    /// </summary>
    public byte[] PrintImage(byte[] image, bool isHiDPI, bool isLegacy = false, int maxWidth = -1, int color = 1)
    {
        using var decoded = SKBitmap.Decode(image)
            ?? throw new ArgumentException("The image data is not in a known image format.", nameof(image));
        var bitmap = decoded;
        if (maxWidth > 0 && decoded.Width > maxWidth)
        {
            var height = Math.Max(1, decoded.Height * maxWidth / decoded.Width);
            bitmap = decoded.Resize(new SKImageInfo(maxWidth, height), SKFilterQuality.None)
                ?? throw new InvalidOperationException("The image could not be scaled.");
        }

        try
        {
            var widthBytes = (bitmap.Width + 7) / 8;
            var raster = new byte[widthBytes * bitmap.Height];
            for (var y = 0; y < bitmap.Height; y++)
            for (var x = 0; x < bitmap.Width; x++)
            {
                var pixel = bitmap.GetPixel(x, y);
                var luminance = (pixel.Red * 299 + pixel.Green * 587 + pixel.Blue * 114) / 1000;
                if (pixel.Alpha >= 128 && luminance < 128)
                    raster[y * widthBytes + x / 8] |= (byte)(0x80 >> (x % 8));
            }

            return isLegacy
                ? RasterBitImage(raster, widthBytes, bitmap.Height, isHiDPI)
                : GraphicsBufferImage(raster, bitmap.Width, bitmap.Height, isHiDPI, color);
        }
        finally
        {
            if (!ReferenceEquals(bitmap, decoded))
                bitmap.Dispose();
        }
    }

    /// <summary>GS v 0 m xL xH yL yH d1...dk (m = 0 normal, 3 double width and height).</summary>
    private static byte[] RasterBitImage(byte[] raster, int widthBytes, int height, bool isHiDPI)
    {
        var bytes = new List<byte>(raster.Length + 8)
        {
            Gs, (byte)'v', (byte)'0', (byte)(isHiDPI ? 0 : 3),
            (byte)(widthBytes & 0xFF), (byte)(widthBytes >> 8),
            (byte)(height & 0xFF), (byte)(height >> 8),
        };
        bytes.AddRange(raster);
        return bytes.ToArray();
    }

    /// <summary>
    /// GS ( L / GS 8 L function 112 (store raster graphics: a = 48 monochrome, bx/by = scale,
    /// c = colour 49-52, xL xH yL yH, data), then function 50 (print the buffer).
    /// </summary>
    private static byte[] GraphicsBufferImage(byte[] raster, int width, int height, bool isHiDPI, int color)
    {
        var scale = (byte)(isHiDPI ? 1 : 2);
        var header = new byte[]
        {
            48, 112, 48, scale, scale, (byte)(48 + Math.Clamp(color, 1, 4)),
            (byte)(width & 0xFF), (byte)(width >> 8), (byte)(height & 0xFF), (byte)(height >> 8),
        };
        var length = header.Length + raster.Length;
        var bytes = new List<byte>(length + 16);
        if (length <= 0xFFFF)
            bytes.AddRange([Gs, (byte)'(', (byte)'L', (byte)(length & 0xFF), (byte)(length >> 8)]);
        else
            bytes.AddRange([Gs, (byte)'8', (byte)'L',
                (byte)(length & 0xFF), (byte)((length >> 8) & 0xFF), (byte)((length >> 16) & 0xFF), (byte)(length >> 24)]);
        bytes.AddRange(header);
        bytes.AddRange(raster);
        bytes.AddRange([Gs, (byte)'(', (byte)'L', 2, 0, 48, 50]);
        return bytes.ToArray();
    }
}
