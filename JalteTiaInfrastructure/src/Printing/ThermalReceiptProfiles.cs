/// <summary>
/// How WindowsReceiptPrinter sizes the fiscal QR image on the page.
/// </summary>
public enum QrCodeLayoutScaleMode
{
    /// <summary>A square of whole modules.</summary>
    Square,

    /// <summary>Whole modules across, the height following the image's own aspect ratio.</summary>
    AutomaticAspect,
}

/// <summary>
/// QR layout defaults of the Windows driver receipt: the module size used when the receipt data
/// does not give one, the quiet-zone margin in pixels, and the scale mode.
/// </summary>
public static class ThermalReceiptProfiles
{
    public const int QrCodeTargetModuleDots = 4;
    public const int QrCodeLayoutPixelMargin = 0;
    public const QrCodeLayoutScaleMode QrCodeLayoutScaleMode = global::QrCodeLayoutScaleMode.Square;
}
