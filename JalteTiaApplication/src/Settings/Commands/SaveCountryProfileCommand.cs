/*
 * MediatR command that carries one country profile's currency, locale, label, date-format and
 * cash-denomination settings, with a nullable Id, and whose handler returns an int.
 */
using MediatR;

namespace JalteTia.Application.Settings.Commands;

public record SaveCountryProfileCommand(
    int? Id,
    string CountryCode,
    string CurrencyCode,
    string CurrencySymbol,
    int CurrencyDecimalPlaces,
    string UiLocale,
    string ReceiptLocale,
    string TaxIdLabel,
    string BuyerIdFormat,
    string BusinessIdLabel,
    string DateFormat,
    string CashDenominations
) : IRequest<int>;
