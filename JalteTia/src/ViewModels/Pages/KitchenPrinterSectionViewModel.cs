/*
 * Edits the printer connections for two stations, Kitchen and Bar, which are stored together as
 * one JSON object under a single setting. Loading parses that object, splits each station's entry
 * into a connection type and an address, and passes them to the matching
 * PrinterConnectionViewModel through Init. Saving rebuilds the object from both connections and
 * sends it as one setting command. The load starts unawaited in the constructor, and load and save
 * each use their own scope.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Settings.Commands;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

public partial class KitchenPrinterSectionViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public string DisplayName => "Kitchen Printers";

    /// <summary>The Kitchen station printer (Station = "Kitchen").</summary>
    public PrinterConnectionViewModel Kitchen { get; } = new();

    /// <summary>The Bar station printer (Station = "Bar").</summary>
    public PrinterConnectionViewModel Bar { get; } = new();

    [ObservableProperty] private string? _statusMessage;

    public KitchenPrinterSectionViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var map = await settings.GetAsync("Kitchen.StationPrinterMap", null);
        // A missing or empty setting leaves both stations at their default state.
        if (string.IsNullOrEmpty(map)) return;

        // Malformed JSON throws inside Deserialize and is swallowed by the empty catch, so neither
        // station is changed.
        try
        {
            var dict = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(map);
            if (dict == null) return;
            // A station absent from the map gets an empty string, which ApplyStation ignores.
            ApplyStation(Kitchen, dict.GetValueOrDefault("Kitchen", ""));
            ApplyStation(Bar, dict.GetValueOrDefault("Bar", ""));
        }
        catch { }
    }

    /// <summary>
    /// For example, "Windows|KitchenQueue" gives type "Windows" and address "KitchenQueue". A bare
    /// "KitchenQueue" keeps the whole string as the address and takes its type from the station's
    /// current IsWindows.
    /// </summary>
    private static void ApplyStation(PrinterConnectionViewModel station, string stored)
    {
        if (string.IsNullOrWhiteSpace(stored)) return;
        // Stored as "ConnectionType|Address" or as a bare address.
        var pipe = stored.IndexOf('|');
        // The split is at the first pipe, so any later pipe stays part of the address.
        if (pipe >= 0)
            station.Init(stored[..pipe], stored[(pipe + 1)..]);
        else
            station.Init(station.IsWindows ? "Windows" : "Network", stored);
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Stations with a blank address are left out. With both blank the stored JSON is {}, and a
        // later load applies nothing. Otherwise it looks like {"Kitchen":"Network|host"}, the same
        // pipe form ApplyStation reads back.
        var dict = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(Kitchen.Address))
            dict["Kitchen"] = Kitchen.ConnectionType + "|" + Kitchen.Address.Trim();
        if (!string.IsNullOrWhiteSpace(Bar.Address))
            dict["Bar"] = Bar.ConnectionType + "|" + Bar.Address.Trim();

        var json = System.Text.Json.JsonSerializer.Serialize(dict);
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        await mediator.Send(new SaveSettingCommand("Kitchen.StationPrinterMap", json));
        StatusMessage = "Saved";
    }
}
