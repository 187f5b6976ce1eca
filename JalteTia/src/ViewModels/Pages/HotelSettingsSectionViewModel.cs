/*
 * A settings page view model that shows branding text and an optional property kind read from the
 * settings service. It also lists room types, bed types and amenities fetched with MediatR
 * queries. Each add or archive command checks its input at once, then passes the real work to
 * ManagerPinDialog.RequestPin as a callback. That callback opens its own DI scope, sends a command
 * carrying the cashier id, reloads all three lists and reports through StatusMessage and
 * IsStatusError. Re-seeding reports through its own pair of fields, so it never overwrites the
 * catalog status line.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Hotel.Catalog.Commands;
using JalteTia.Application.Hotel.Catalog.Queries;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace JalteTia.ViewModels.Pages;

public partial class HotelSettingsSectionViewModel : ObservableObject
{
    /// <summary>
    /// The root provider is kept instead of resolved services, so each operation creates a
    /// short-lived scope and disposes it when the operation ends.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Sent with every create and archive command this section issues.
    /// </summary>
    private readonly int _cashierId;

    public string DisplayName => "Hotel catalogs";

    [ObservableProperty]
    private string _companyName = string.Empty;

    [ObservableProperty]
    private string _companyAddress = string.Empty;

    [ObservableProperty]
    private string _propertyKindText = string.Empty;

    [ObservableProperty]
    private bool _hasPropertyKind;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _isStatusError;

    [ObservableProperty]
    private string _newRoomTypeName = string.Empty;

    [ObservableProperty]
    private string _newBedTypeName = string.Empty;

    /// <summary>
    /// Starting value of the capacity field, restored after each successful bed type creation.
    /// </summary>
    [ObservableProperty]
    private int _newBedTypeSleepCapacity = 2;

    [ObservableProperty]
    private string _newAmenityName = string.Empty;

    [ObservableProperty]
    private string? _seedStatusMessage;

    [ObservableProperty]
    private bool _isSeedWorking;

    public ObservableCollection<RoomTypeItem> RoomTypes { get; } = new();
    public ObservableCollection<BedTypeItem> BedTypes { get; } = new();
    public ObservableCollection<AmenityItem> Amenities { get; } = new();

    public ManagerPinDialogViewModel ManagerPinDialog { get; }

    public HotelSettingsSectionViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        // Resolved once from the provider passed in, so one dialog instance serves every command
        // in this section.
        ManagerPinDialog = serviceProvider.GetRequiredService<ManagerPinDialogViewModel>();
        // Not awaited: the constructor returns while loading continues, so the collections start
        // empty and fill in later.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var settings  = scope.ServiceProvider.GetRequiredService<ISettingsService>();
        var mediator  = scope.ServiceProvider.GetRequiredService<IMediator>();

        // The null fallback keeps the bound text non-null even if the setting comes back null.
        CompanyName = await settings.GetAsync("Branding.CompanyName",       string.Empty) ?? string.Empty;
        CompanyAddress = await settings.GetAsync("Branding.CompanyAddress",     string.Empty) ?? string.Empty;

        // A null default lets a missing setting be told apart; a blank or whitespace-only value
        // also counts as not set, leaving PropertyKindText empty.
        var propertyKind = await settings.GetAsync("Store.PropertyKind", null);
        HasPropertyKind = !string.IsNullOrWhiteSpace(propertyKind);
        PropertyKindText = HasPropertyKind
            ? propertyKind!
            : string.Empty;

        await ReloadCatalogsAsync(mediator);
    }

    private async Task ReloadCatalogsAsync(IMediator mediator)
    {
        // The three queries run one after another on the caller's mediator, so every caller awaits
        // this while its scope is still open.
        var roomTypes = await mediator.Send(new ListRoomTypesQuery());
        var bedTypes = await mediator.Send(new ListBedTypesQuery());
        var amenities = await mediator.Send(new ListAmenitiesQuery());

        // Marshal ObservableCollection mutations onto the UI thread
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The collections are get-only, so they are cleared and refilled in place and bindings
            // keep pointing at the same instances.
            RoomTypes.Clear();
            foreach (var roomType in roomTypes) RoomTypes.Add(roomType);
            BedTypes.Clear();
            foreach (var bedType in bedTypes) BedTypes.Add(bedType);
            Amenities.Clear();
            foreach (var amenity in amenities) Amenities.Add(amenity);
        });
    }

    [RelayCommand]
    private void AddRoomType()
    {
        if (string.IsNullOrWhiteSpace(NewRoomTypeName))
        {
            SetStatus("Enter a room type name.", true);
            return;
        }

        var name = NewRoomTypeName.Trim();
        // The trimmed name is captured now, so editing the text box while the PIN dialog is open
        // does not change what gets created; "  Suite " is sent as "Suite".
        ManagerPinDialog.RequestPin(() => _ = ExecuteAddRoomType(name));
    }

    private async Task ExecuteAddRoomType(string name)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // Next sort order is one past the highest in the last loaded list: existing orders 0,
            // 3 and 5 give 6, and an empty list gives 0.
            var sort = RoomTypes.Count == 0 ? 0 : RoomTypes.Max(r => r.SortOrder) + 1;

            await mediator.Send(new CreateRoomTypeCommand(name, null, sort, _cashierId));
            // The input is cleared only after the command succeeds; if it throws, the text stays
            // and the exception message is shown as an error.
            NewRoomTypeName = string.Empty;
            await ReloadCatalogsAsync(mediator);
            SetStatus($"Room type '{name}' added.");
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, true);
        }
    }

    [RelayCommand]
    private void ArchiveRoomType(RoomTypeItem? item)
    {
        if (item is null)
        {
            return;
        }

        // Id and Name are copied when the PIN is requested, so the callback does not depend on the
        // item object later.
        ManagerPinDialog.RequestPin(() => _ = ExecuteArchiveRoomType(item.Id, item.Name));
    }

    private async Task ExecuteArchiveRoomType(int id, string name)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new ArchiveRoomTypeCommand(id, _cashierId));
            await ReloadCatalogsAsync(mediator);
            SetStatus($"Archived room type '{name}'.");
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, true);
        }
    }

    [RelayCommand]
    private void AddBedType()
    {
        if (string.IsNullOrWhiteSpace(NewBedTypeName))
        {
            SetStatus("Enter a bed type name.", true);
            return;
        }

        // Zero or negative capacities are rejected here, before any PIN is requested.
        if (NewBedTypeSleepCapacity < 1)
        {
            SetStatus("Sleep capacity must be at least 1.", true);
            return;
        }

        var name = NewBedTypeName.Trim();
        // Captured with the name so the callback uses the values validated above.
        var capacity = NewBedTypeSleepCapacity;
        ManagerPinDialog.RequestPin(() => _ = ExecuteAddBedType(name, capacity));
    }

    private async Task ExecuteAddBedType(string name, int capacity)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new CreateBedTypeCommand(name, capacity, _cashierId));
            NewBedTypeName = string.Empty;
            // Resets the capacity to its starting value of 2, ready for the next entry.
            NewBedTypeSleepCapacity = 2;
            await ReloadCatalogsAsync(mediator);
            SetStatus($"Bed type '{name}' added.");
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, true);
        }
    }

    [RelayCommand]
    private void ArchiveBedType(BedTypeItem? item)
    {
        if (item is null)
        {
            return;
        }

        ManagerPinDialog.RequestPin(() => _ = ExecuteArchiveBedType(item.Id, item.Name));
    }

    private async Task ExecuteArchiveBedType(int id, string name)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new ArchiveBedTypeCommand(id, _cashierId));
            await ReloadCatalogsAsync(mediator);
            SetStatus($"Archived bed type '{name}'.");
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, true);
        }
    }

    [RelayCommand]
    private void AddAmenity()
    {
        if (string.IsNullOrWhiteSpace(NewAmenityName))
        {
            SetStatus("Enter an amenity name.", true);
            return;
        }

        var name = NewAmenityName.Trim();
        ManagerPinDialog.RequestPin(() => _ = ExecuteAddAmenity(name));
    }

    private async Task ExecuteAddAmenity(string name)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // Same rule as room types: one past the current maximum SortOrder, or 0 when there are
            // no amenities.
            var sort = Amenities.Count == 0 ? 0 : Amenities.Max(a => a.SortOrder) + 1;

            await mediator.Send(new CreateAmenityCommand(name, null, sort, _cashierId));
            NewAmenityName = string.Empty;
            await ReloadCatalogsAsync(mediator);
            SetStatus($"Amenity '{name}' added.");
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, true);
        }
    }

    [RelayCommand]
    private void ArchiveAmenity(AmenityItem? item)
    {
        if (item is null)
        {
            return;
        }

        // Like the other archive commands, a null item is ignored without a status message.
        ManagerPinDialog.RequestPin(() => _ = ExecuteArchiveAmenity(item.Id, item.Name));
    }

    private async Task ExecuteArchiveAmenity(int id, string name)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new ArchiveAmenityCommand(id, _cashierId));
            await ReloadCatalogsAsync(mediator);
            SetStatus($"Archived amenity '{name}'.");
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, true);
        }
    }

    [RelayCommand]
    private async Task ReseedDefaultsAsync()
    {
        // Set before the work starts and cleared in finally, so it is false again after both
        // success and failure.
        IsSeedWorking = true;
        // The previous seed message is cleared so a stale result is not shown while the seeder
        // runs.
        SeedStatusMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var seeder = scope.ServiceProvider.GetRequiredService<IHotelCatalogSeeder>();
            // The seeder and the mediator used for the reload come from the same scope and are
            // released together.
            await seeder.SeedIfNeededAsync();

            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await ReloadCatalogsAsync(mediator);
            SeedStatusMessage = "Default catalogs re-seeded.";
        }
        catch (Exception ex)
        {
            // Failures are kept in the seed message rather than the catalog status line.
            SeedStatusMessage = $"Re-seed failed: {ex.Message}";
        }
        finally
        {
            IsSeedWorking = false;
        }
    }

    /// <summary>
    /// Success and error messages share one field pair, so each call replaces the previous message;
    /// isError defaults to false for success.
    /// </summary>
    private void SetStatus(string message, bool isError = false)
    {
        StatusMessage = message;
        IsStatusError = isError;
    }
}
