/*
 * Prints a receipt through a Windows printer driver, using the printer name stored in settings
 * under the Windows-driver key. PrintAsync splits the receipt journal around the QR marker, sizes
 * a paper width from millimetres, and draws the journal lines, the QR image and the trailing lines
 * in one PrintPage handler. The handler captures the split lines, the QR flag and the receipt
 * data, so they must be ready before Print() runs. Results are returned as completed tasks, and
 * any exception during setup or printing becomes false.
 */
using System.Drawing;
using System.Drawing.Printing;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;
using JalteTia.Application.Common.Helpers;

public sealed class WindowsReceiptPrinter : IWindowsDriverReceiptPrinter
{
    private readonly ISettingsService _settingsService;

    public WindowsReceiptPrinter(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Reads the setting synchronously on every access and is true only when a non-blank printer
    /// name is stored.
    /// </summary>
    public bool IsAvailable =>
        !string.IsNullOrWhiteSpace(_settingsService.GetAsync(PrintingSettingsKeys.WindowsDriverPrinter, (string?)null).GetAwaiter().GetResult());

    public Task<bool> PrintAsync(ThermalReceiptData data)
    {
        var printerName = _settingsService.GetAsync(PrintingSettingsKeys.WindowsDriverPrinter, (string?)null).GetAwaiter().GetResult();
        // With no configured printer nothing is printed and the caller gets false.
        if (string.IsNullOrWhiteSpace(printerName))
        {
            return Task.FromResult(false);
        }

        try
        {
            // Without a QR image the whole journal is drawn as one block and postfix stays empty,
            // so the marker split is only used when there is an image to place between the head
            // and the tail.
            var hasQr = !string.IsNullOrEmpty(data.QRCodeBase64);
            var journalSplit = JournalLayout.SplitAtMarker(data.Journal);
            var prefix = (hasQr ? journalSplit.Head : data.Journal).Split('\n');
            var postfix = hasQr && !string.IsNullOrEmpty(journalSplit.Tail) 
                ? journalSplit.Tail.Split('\n') 
                : [];

            // Converts millimetres to hundredths of an inch, the unit PaperSize uses; for example
            // 80 mm gives 80 * 100 / 25.4 = 314.96, rounded to 315.
            var paperWidth = (int)Math.Round(data.PaperWidthMm * 100 / 25.4);

            var printDocument = new PrintDocument
            {
                PrinterSettings = { PrinterName = printerName },
                DefaultPageSettings = {
                    PaperSize = new PaperSize("FiscoReceipt", paperWidth, 0),
                    Margins = new Margins(10, 10, 10, 10)
                }
            };

            // The handler draws everything on one page by moving y downward.
            printDocument.PrintPage += (s, e) =>
            {
                var graphics = e.Graphics ?? throw new InvalidOperationException("Graphics context is null");
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                using var monoFont = new Font("Courier New", 9.5f, FontStyle.Bold);
                var itemHeight = monoFont.GetHeight(graphics);
                float y = 0;

                // Each line is drawn in a 50-unit-high box with NoClip, so text is not cut off,
                // and y advances by exactly one font line height.
                for (int i = 0; i < prefix.Length; i++)
                {
                    var line = prefix[i];
                    graphics.DrawString(
                        line + (i < prefix.Length - 1 ? "\n" : ""),
                        monoFont,
                        Brushes.Black,
                        new RectangleF(0, y, e.PageBounds.Width, 50),
                        new StringFormat(StringFormatFlags.NoClip) { Alignment = StringAlignment.Near });
                    y += itemHeight;
                }

                if (hasQr)
                {
                    // Same value as paperWidth, used to centre the image.
                    var pageWidth = (int)Math.Round(data.PaperWidthMm * 100 / 25.4);
                    var qrBytes = Convert.FromBase64String(data.QRCodeBase64!);
                    using var qrStream = new MemoryStream(qrBytes);
                    double physicalPx = data.PaperWidthMm / 25.4 * 300.0;

                    double maxQrSizePx = physicalPx * 0.355;
                    // Rounds down to a multiple of 132. For 80 mm: 80 / 25.4 * 300 = 944.88, times
                    // 0.355 = 335.43, divided by 132 = 2.54, floored to 2, giving 264.
                    int fixedQrSizePx = (int)Math.Floor(maxQrSizePx / 132) * 132;

                    using var qrImage = Image.FromStream(qrStream);
                    // The base size is never smaller than the decoded image's own width.
                    fixedQrSizePx = (int)Math.Max(qrImage.Width, fixedQrSizePx);

                    // Scale the QR by the raster's native layout. The codec emits a quiet
                    // zone plus a `layout_scale_multiplier`-rounded module size, so standard
                    // fixed multipliers (e.g. 132px) still produce ragged modules; inverting
                    // the rounding here yields integer module dimensions.
                    var moduleSizePx = data.QrCodePrintedModulePixels is int mp && mp > 0
                        ? mp
                        : ThermalReceiptProfiles.QrCodeTargetModuleDots;
                    var multiplier = AdaptiveRasterizationHelper.SolveSquareLayoutMultiplier(
                        fixedQrSizePx,
                        ThermalReceiptProfiles.QrCodeLayoutPixelMargin,
                        moduleSizePx);
                    // Any scale mode other than AutomaticAspect uses the same square dimension for
                    // both width and height. AutomaticAspect takes width and height from the
                    // geometry computed from the image's own dimensions.
                    var squareLayoutMode = ThermalReceiptProfiles.QrCodeLayoutScaleMode != QrCodeLayoutScaleMode.AutomaticAspect;
                    var targetWidth = squareLayoutMode
                        ? AdaptiveRasterizationHelper.SquareLayoutDimension(fixedQrSizePx, multiplier, moduleSizePx)
                        : AdaptiveRasterizationHelper.AutomaticAspectGeometry(
                            fixedQrSizePx,
                            qrImage.Width,
                            qrImage.Height,
                            ThermalReceiptProfiles.QrCodeLayoutPixelMargin,
                            moduleSizePx,
                            multiplier).TargetWidth;
                    var targetHeight = squareLayoutMode
                        ? AdaptiveRasterizationHelper.SquareLayoutDimension(fixedQrSizePx, multiplier, moduleSizePx)
                        : AdaptiveRasterizationHelper.AutomaticAspectGeometry(
                            fixedQrSizePx,
                            qrImage.Width,
                            qrImage.Height,
                            ThermalReceiptProfiles.QrCodeLayoutPixelMargin,
                            moduleSizePx,
                            multiplier).TargetHeight;
                    // Centring offset on the page, shifted 15 units left and floored at 0. For
                    // example, a 315-wide page and a 264-wide image give (315 - 264) / 2 = 25,
                    // then 25 - 15 = 10.
                    int paddingAround = (pageWidth - targetWidth) / 2;
                    var padding = Math.Max(paddingAround - 15, 0);

                    // Leaves a gap of 0.15 of a line above the image and 0.1 of a line below it
                    // before the tail text resumes.
                    y += itemHeight * 0.15f;
                    graphics.DrawImage(qrImage, padding, y, targetWidth, targetHeight);
                    y += targetHeight + (itemHeight * 0.1f);
                }

                if (postfix.Length > 0)
                {
                    for (int i = 0; i < postfix.Length; i++)
                    {
                        var line = postfix[i];
                        graphics.DrawString(
                            line + (i < postfix.Length - 1 ? "\n" : ""),
                            monoFont,
                            Brushes.Black,
                            new RectangleF(0, y, e.PageBounds.Width, 50),
                            new StringFormat(StringFormatFlags.NoClip) { Alignment = StringAlignment.Near });
                        y += itemHeight;
                    }
                }
            };

            // Print() runs the PrintPage handler, so an error raised while drawing, such as a bad
            // base64 string, reaches the catch below.
            printDocument.Print();
            return Task.FromResult(true);
        }
        catch
        {
            // Every failure is reported only as false. No exception detail is passed to the
            // caller.
            return Task.FromResult(false);
        }
    }
}
