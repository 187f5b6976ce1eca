/*
 * Formats money and dates using the active country profile, which is loaded on first use and
 * cached until Refresh marks it stale. Each public member calls EnsureLoaded. EnsureLoaded reads
 * the profile once under a lock and keeps the built-in defaults when it cannot. Currency strings
 * use a number format taken from the profile's locale, with the profile's symbol and decimal
 * count.
 */
using System.Globalization;
using JalteTia.Application.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Infrastructure.Services;

public class FormattingService : IFormattingService
{
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// These defaults apply until a profile loads, and they remain when loading fails or finds no
    /// profile.
    /// </summary>
    private string _currencyCode = "FJD";
    private string _currencySymbol = "$";
    private int _decimalPlaces = 2;
    private string _uiLocale = "en-US";
    private string _dateFormat = "dd/MM/yyyy";
    private string _taxIdLabel = "TIN";
    private string _businessIdLabel = "Company No.";
    private string[] _cashDenominations = ["5", "10", "20", "50", "100"];

    // Currency amounts are formatted with a NumberFormatInfo derived from the
    // active profile's UI locale, overriding the symbol and decimal digits with
    // the profile's values.
    private NumberFormatInfo _currencyFormat = CultureInfo.InvariantCulture.NumberFormat;

    private bool _loaded;
    private readonly object _lock = new();

    public FormattingService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public string CurrencyCode { get { EnsureLoaded(); return _currencyCode; } }
    public string CurrencySymbol { get { EnsureLoaded(); return _currencySymbol; } }
    public string TaxIdLabel { get { EnsureLoaded(); return _taxIdLabel; } }
    public string BusinessIdLabel { get { EnsureLoaded(); return _businessIdLabel; } }
    public string[] CashDenominations { get { EnsureLoaded(); return _cashDenominations; } }

    public string FormatCurrency(decimal amount)
    {
        EnsureLoaded();
        return amount.ToString("C", _currencyFormat);
    }

    public string FormatDate(DateTime date)
    {
        EnsureLoaded();
        // The pattern is applied with the current thread culture, not the profile locale, so the
        // "/" in a custom pattern follows that culture's date separator.
        return date.ToString(_dateFormat);
    }

    public string FormatDateTime(DateTime dateTime)
    {
        EnsureLoaded();
        // Appends the 24-hour time to the date pattern, so 2:07 PM prints as 14:07 after the date.
        return dateTime.ToString(_dateFormat + " HH:mm");
    }

    public void Refresh()
    {
        lock (_lock)
        {
            // Only clears the flag. The next member that calls EnsureLoaded reloads the profile.
            _loaded = false;
        }
    }

    private void EnsureLoaded()
    {
        // The flag is read without the lock as a fast path and checked again inside it, so only
        // one thread loads the profile at a time.
        if (_loaded) return;

        lock (_lock)
        {
            if (_loaded) return;

            try
            {
                using var scope = _serviceProvider.CreateScope();
                var profileService = scope.ServiceProvider.GetRequiredService<ICountryProfileService>();
                // Blocks on the async call because this runs inside a lock and is reached from
                // synchronous property getters.
                var profile = profileService.GetActiveProfileAsync().GetAwaiter().GetResult();
                if (profile != null)
                {
                    _currencyCode = profile.CurrencyCode;
                    _currencySymbol = profile.CurrencySymbol;
                    _decimalPlaces = profile.CurrencyDecimalPlaces;
                    // An empty UI locale falls back to en-US. The other fields are copied as they
                    // come.
                    _uiLocale = string.IsNullOrWhiteSpace(profile.UiLocale) ? "en-US" : profile.UiLocale;
                    _dateFormat = profile.DateFormat;
                    _taxIdLabel = profile.TaxIdLabel;
                    _businessIdLabel = profile.BusinessIdLabel;
                    // Empty entries are dropped, so "5,,10" gives two denominations. The entries
                    // are not trimmed.
                    _cashDenominations = profile.CashDenominations.Split(',', StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch
            {
                // Database not yet migrated or profile not seeded — use defaults
            }

            // The format is rebuilt even when loading failed, so the defaults still produce a
            // usable format. The flag is set only after every field has been written.
            _currencyFormat = BuildCurrencyFormat(_uiLocale, _currencySymbol, _decimalPlaces);
            _loaded = true;
        }
    }

    private static NumberFormatInfo BuildCurrencyFormat(string locale, string symbol, int decimals)
    {
        NumberFormatInfo format;
        try
        {
            // The result is cloned because number formats from GetCultureInfo are read-only and
            // would throw on the assignments below.
            format = (NumberFormatInfo)CultureInfo.GetCultureInfo(locale).NumberFormat.Clone();
        }
        catch (CultureNotFoundException)
        {
            // Unknown locale: fall back to invariant culture.
            format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        }
        // With locale en-US, symbol "$" and 2 decimals, 1234.5 formats as "$1,234.50".
        format.CurrencySymbol = symbol;
        format.CurrencyDecimalDigits = decimals;
        return format;
    }
}
