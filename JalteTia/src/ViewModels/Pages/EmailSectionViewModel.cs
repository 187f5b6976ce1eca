/*
 * Loads the SMTP email settings into bindable properties and writes them back as one string
 * setting per field. The constructor starts loading without awaiting it. Saving sends one save
 * command per field through a scoped mediator. A flag set on a failed load makes saving refuse, so
 * defaults shown after a failure never replace stored values.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

public partial class EmailSectionViewModel : ObservableObject
{
    /// <summary>
    /// Used to open a fresh service scope for each load and save, so scoped services are created
    /// per operation and disposed with it.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "Email (SMTP)";

    [ObservableProperty] private string _smtpHost = string.Empty;
    /// <summary>
    /// The port is kept as text; it is stored and bound without being parsed as a number.
    /// </summary>
    [ObservableProperty] private string _smtpPort = "587";
    [ObservableProperty] private string _smtpUsername = string.Empty;
    [ObservableProperty] private string _smtpPassword = string.Empty;
    [ObservableProperty] private bool _smtpUseSsl = true;
    [ObservableProperty] private string _fromAddress = string.Empty;
    [ObservableProperty] private string _fromName = "AlleLix POS";
    [ObservableProperty] private string? _statusMessage;

    /// <summary>
    /// Set only when loading throws and never cleared, so saving stays blocked until a new instance
    /// loads successfully.
    /// </summary>
    private bool _loadFailed;

    public EmailSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // The task is discarded, so the constructor returns before values arrive; the catch in
        // LoadAsync keeps failures from being lost unobserved.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();

            SmtpHost = await settings.GetAsync("Email.SmtpHost", "") ?? "";
            SmtpPort = await settings.GetAsync("Email.SmtpPort", "587") ?? "587";
            SmtpUsername = await settings.GetAsync("Email.SmtpUsername", "") ?? "";
            SmtpPassword = await settings.GetAsync("Email.SmtpPassword", "") ?? "";
            // Only the exact lowercase string "true" turns SSL on; "True", "1" or any other stored
            // value gives false.
            SmtpUseSsl = await settings.GetAsync("Email.SmtpUseSsl", "true") == "true";
            FromAddress = await settings.GetAsync("Email.FromAddress", "") ?? "";
            FromName = await settings.GetAsync("Email.FromName", "AlleLix POS") ?? "AlleLix POS";
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            StatusMessage = $"Failed to load email settings: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Guards against writing the empty-string or default values left in place when LoadAsync
        // failed.
        if (_loadFailed)
        {
            StatusMessage = "Email settings could not be loaded; not saved";
            return;
        }

        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        await mediator.Send(new SaveSettingCommand("Email.SmtpHost", SmtpHost));
        await mediator.Send(new SaveSettingCommand("Email.SmtpPort", SmtpPort));
        await mediator.Send(new SaveSettingCommand("Email.SmtpUsername", SmtpUsername));
        await mediator.Send(new SaveSettingCommand("Email.SmtpPassword", SmtpPassword));
        // Lowercasing gives "true"/"false", which matches the exact comparison in LoadAsync, so
        // the value round-trips.
        await mediator.Send(new SaveSettingCommand("Email.SmtpUseSsl", SmtpUseSsl.ToString().ToLowerInvariant()));
        await mediator.Send(new SaveSettingCommand("Email.FromAddress", FromAddress));
        await mediator.Send(new SaveSettingCommand("Email.FromName", FromName));

        // Reached only if every send completes; an exception from any send propagates, leaving
        // earlier keys saved and the status unchanged.
        StatusMessage = "Saved";
    }
}
