namespace JalteTia.Application.Common.Helpers;

/// <summary>
/// Setting keys of the receipt printers.
/// </summary>
public static class PrintingSettingsKeys
{
    public const string WindowsDriverPrinter = "Printer.Address";
}
