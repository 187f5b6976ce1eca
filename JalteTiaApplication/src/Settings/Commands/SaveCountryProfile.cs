/*
 * Saves a country profile and makes it the one active profile. The handler clears the active flag
 * on every currently active profile, then loads the profile named by the command's Id or creates a
 * new one. It copies every command field onto that profile, marks it active and commits all these
 * changes with one SaveChangesAsync call. It then refreshes the formatting service. The validator
 * sets the rules that the command fields must meet.
 */
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Settings.Commands;

public class SaveCountryProfileHandler(IJalteTiaDbContext dbContext, IFormattingService formattingService) : IRequestHandler<SaveCountryProfileCommand, int>
{
    public async Task<int> Handle(SaveCountryProfileCommand command, CancellationToken cancellationToken)
    {
        // These deactivations are only tracked here and are committed with the profile edits
        // below, so only this profile stays active after the save.
        var existingProfiles = await dbContext.CountryProfiles.Where(p => p.IsActive).ToListAsync(cancellationToken);
        foreach (var p in existingProfiles)
        {
            p.IsActive = false;
        }

        // An Id that matches no row gives null, so a new profile is created instead of an error
        // being raised.
        var profile = command.Id.HasValue ? await dbContext.CountryProfiles.FindAsync([command.Id.Value], cancellationToken) : null;

        if (profile is null)
        {
            profile = new CountryProfile();
            dbContext.CountryProfiles.Add(profile);
        }

        profile.CountryCode = command.CountryCode;
        profile.CurrencyCode = command.CurrencyCode;
        profile.CurrencySymbol = command.CurrencySymbol;
        profile.CurrencyDecimalPlaces = command.CurrencyDecimalPlaces;
        profile.UiLocale = command.UiLocale;
        profile.ReceiptLocale = command.ReceiptLocale;
        profile.TaxIdLabel = command.TaxIdLabel;
        profile.BuyerIdFormat = command.BuyerIdFormat;
        profile.BusinessIdLabel = command.BusinessIdLabel;
        profile.DateFormat = command.DateFormat;
        profile.CashDenominations = command.CashDenominations;
        profile.IsActive = true;

        await dbContext.SaveChangesAsync(cancellationToken);
        // Refresh runs only after the save completes; if SaveChangesAsync throws, this line is not
        // reached.
        formattingService.Refresh();
        
        return profile.Id;
    }
}

public class SaveCountryProfileValidator : AbstractValidator<SaveCountryProfileCommand>
{
    public SaveCountryProfileValidator()
    {
        RuleFor(x => x.CountryCode).NotEmpty().Length(2);
        RuleFor(x => x.CurrencyCode).NotEmpty().Length(3);
        RuleFor(x => x.CurrencySymbol).NotEmpty();
        // For example, 2 for a currency with cents; 5 or -1 is rejected.
        RuleFor(x => x.CurrencyDecimalPlaces).InclusiveBetween(0, 4);
        RuleFor(x => x.UiLocale).NotEmpty();
        RuleFor(x => x.TaxIdLabel).NotEmpty();
        RuleFor(x => x.DateFormat).NotEmpty();
        // "1,5,10" passes, while "1, 5", "1,,5" or "5," fail the pattern.
        RuleFor(x => x.CashDenominations).NotEmpty().Matches(@"^(\d+,)*\d+$").WithMessage("Denominations must be comma separated numbers");
    }
}
