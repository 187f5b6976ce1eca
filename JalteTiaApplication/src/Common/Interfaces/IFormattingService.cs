/*
 * Formats money, dates and date-times, and exposes the currency code and symbol, tax and business
 * ID labels and cash denominations, plus a parameterless Refresh.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface IFormattingService
{
    string FormatCurrency(decimal amount);
    string FormatDate(DateTime date);
    string FormatDateTime(DateTime dateTime);
    string CurrencyCode { get; }
    string CurrencySymbol { get; }
    string TaxIdLabel { get; }
    string BusinessIdLabel { get; }
    string[] CashDenominations { get; }
    void Refresh();
}
