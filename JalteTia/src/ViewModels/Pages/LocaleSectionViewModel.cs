using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using JalteTia.Application.Settings.Queries;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// The active country profile: country, currency and its formatting, ID labels, date format and
/// cash denominations. Saving makes it the one active profile.
/// </summary>
public partial class LocaleSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private int? _profileId;
    // Kept from the loaded profile; the section does not edit them.
    private string _uiLocale = "en-US";
    private string _receiptLocale = "en-US";
    private string _buyerIdFormat = string.Empty;

    public string DisplayName => "Locale & Country";

    /// <summary>Two-letter country codes: the stored profiles' and every region the system knows.</summary>
    public ObservableCollection<string> Countries { get; } = [];

    [ObservableProperty] private string? _countryCode;
    [ObservableProperty] private string _currencyCode = string.Empty;
    [ObservableProperty] private string _currencySymbol = string.Empty;
    [ObservableProperty] private string _decimalPlaces = "2";
    [ObservableProperty] private string _localeTaxIdLabel = string.Empty;
    [ObservableProperty] private string _localeBusinessIdLabel = string.Empty;
    [ObservableProperty] private string _localeDateFormat = "dd.MM.yyyy";
    [ObservableProperty] private string _localeCashDenominations = string.Empty;
    [ObservableProperty] private string? _localeStatusMessage;
    [ObservableProperty] private string? _localeErrorMessage;

    public LocaleSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var stored = await scope.ServiceProvider.GetRequiredService<ICountryProfileService>().GetAllProfilesAsync();
        var regions = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(c => { try { return new RegionInfo(c.Name).TwoLetterISORegionName; } catch (ArgumentException) { return null; } })
            .Where(code => code is { Length: 2 } && char.IsLetter(code[0]));
        foreach (var code in stored.Select(p => p.CountryCode).Concat(regions!).Distinct().Order())
            Countries.Add(code!);

        var profile = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetActiveCountryProfileQuery());
        if (profile is null)
            return;

        _profileId = profile.Id;
        _uiLocale = profile.UiLocale;
        _receiptLocale = profile.ReceiptLocale;
        _buyerIdFormat = profile.BuyerIdFormat;
        CountryCode = profile.CountryCode;
        CurrencyCode = profile.CurrencyCode;
        CurrencySymbol = profile.CurrencySymbol;
        DecimalPlaces = profile.CurrencyDecimalPlaces.ToString(CultureInfo.InvariantCulture);
        LocaleTaxIdLabel = profile.TaxIdLabel;
        LocaleBusinessIdLabel = profile.BusinessIdLabel;
        LocaleDateFormat = profile.DateFormat;
        LocaleCashDenominations = profile.CashDenominations;
    }

    [RelayCommand]
    private async Task LocaleSaveAsync()
    {
        LocaleStatusMessage = null;
        LocaleErrorMessage = null;
        if (!int.TryParse(DecimalPlaces, NumberStyles.Integer, CultureInfo.InvariantCulture, out var decimals))
        {
            LocaleErrorMessage = "Decimal places must be a whole number";
            return;
        }

        try
        {
            using var scope = _serviceProvider.CreateScope();
            _profileId = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new SaveCountryProfileCommand(
                _profileId, CountryCode ?? string.Empty, CurrencyCode.Trim(), CurrencySymbol.Trim(), decimals,
                _uiLocale, _receiptLocale, LocaleTaxIdLabel.Trim(), _buyerIdFormat, LocaleBusinessIdLabel.Trim(),
                LocaleDateFormat.Trim(), LocaleCashDenominations.Trim()));
            LocaleStatusMessage = "Saved";
        }
        catch (ValidationException ex)
        {
            LocaleErrorMessage = ex.Errors.FirstOrDefault()?.ErrorMessage ?? ex.Message;
        }
    }
}
