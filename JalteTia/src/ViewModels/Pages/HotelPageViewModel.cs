using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Hotel.Catalog.Queries;
using JalteTia.Application.Hotel.Commands;
using JalteTia.Application.Hotel.Queries;
using JalteTia.Application.Hotel.RateOverrides.Queries;
using JalteTia.Application.Hotel.Stays.Commands;
using JalteTia.Application.Hotel.Stays.Queries;
using JalteTia.Application.Shifts.Queries;
using JalteTia.Domain.Enums;
using JalteTia.ViewModels.Dialogs;
using JalteTia.Views.Dialogs;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// The hotel page: the floors, the rooms of the selected floor as tiles on a map (filter chips dim
/// the rooms that do not match), the selected room with its housekeeping status and open stay, the
/// open stays and today's rate overrides. It opens the floor, room, duplicate, auto-arrange,
/// walk-in and checkout dialogs.
/// </summary>
public partial class HotelPageViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private string _cashierName = string.Empty;

    public ObservableCollection<FloorSummary> Floors { get; } = new();
    public ObservableCollection<RoomTileViewModel> Rooms { get; } = new();
    public ObservableCollection<HotelFilterChipViewModel> RoomTypeChips { get; } = new();
    public ObservableCollection<HotelFilterChipViewModel> StatusChips { get; } =
    [
        new((int)HousekeepingStatus.Clean, "Clean"),
        new((int)HousekeepingStatus.Dirty, "Dirty"),
        new((int)HousekeepingStatus.OutOfOrder, "Out of order"),
    ];
    public ObservableCollection<OpenStayListItem> OpenStays { get; } = new();
    public ObservableCollection<RoomRateOverrideRow> RateOverrides { get; } = new();

    private List<RoomTypeItem> _roomTypes = new();

    [ObservableProperty] private string _propertyName = "Hotel";
    [ObservableProperty] private FloorSummary? _selectedFloor;
    [ObservableProperty] private RoomTileViewModel? _selectedRoom;
    [ObservableProperty] private RoomDetail? _selectedRoomDetail;
    [ObservableProperty] private OpenStayListItem? _selectedRoomStay;
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private string? _errorMessage;

    public HotelPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        Loaded = LoadAsync();
    }

    /// <summary>The first load (property, catalogs, floors, rooms, stays).</summary>
    public Task Loaded { get; }

    /// <summary>The last room-selection load (room detail and its stay).</summary>
    public Task RoomLoaded { get; private set; } = Task.CompletedTask;

    /// <summary>Parses "85.50" or "85,50" (invariant), as the room and auto-arrange dialogs enter numbers.</summary>
    public static bool TryParseDecimal(string? text, out decimal value) =>
        decimal.TryParse((text ?? string.Empty).Trim().Replace(',', '.'), NumberStyles.Number,
            CultureInfo.InvariantCulture, out value);

    private async Task LoadAsync()
    {
        await RunAsync(async mediator =>
        {
            using var scope = _serviceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IJalteTiaDbContext>();
            _cashierName = await db.Cashiers.Where(c => c.Id == _cashierId).Select(c => c.Name).FirstOrDefaultAsync()
                ?? string.Empty;
            PropertyName = (await mediator.Send(new GetPropertyInfoQuery())).PropertyName ?? "Hotel";
            _roomTypes = (await mediator.Send(new ListRoomTypesQuery())).ToList();
            RoomTypeChips.Clear();
            foreach (var roomType in _roomTypes)
                RoomTypeChips.Add(new HotelFilterChipViewModel(roomType.Id, roomType.Name));
        });
        await RefreshAsync();
    }

    /// <summary>Reloads floors (keeping the selected one), its rooms, the open stays and today's overrides.</summary>
    public async Task RefreshAsync()
    {
        var selectedFloorId = SelectedFloor?.Id;
        var selectedRoomId = SelectedRoom?.Id;
        await RunAsync(async mediator =>
        {
            OpenStays.Clear();
            foreach (var stay in await mediator.Send(new GetOpenStaysQuery()))
                OpenStays.Add(stay);

            RateOverrides.Clear();
            foreach (var row in (await mediator.Send(new ListRoomRateOverridesQuery(DateTime.UtcNow))).Items)
                RateOverrides.Add(row);

            var floors = await mediator.Send(new ListFloorsQuery());
            _refreshingFloors = true;
            try
            {
                Floors.Clear();
                foreach (var floor in floors)
                    Floors.Add(floor);
                SelectedFloor = Floors.FirstOrDefault(f => f.Id == selectedFloorId) ?? Floors.FirstOrDefault();
            }
            finally
            {
                _refreshingFloors = false;
            }
        });
        // The floor's rooms are reloaded even when the same floor stays selected.
        await (RoomsLoaded = LoadRoomsAsync(selectedRoomId));
    }

    /// <summary>The last load of the selected floor's rooms.</summary>
    public Task RoomsLoaded { get; private set; } = Task.CompletedTask;

    private bool _refreshingFloors;

    partial void OnSelectedFloorChanged(FloorSummary? value)
    {
        // While RefreshAsync refills the floors it loads the rooms itself, once.
        if (!_refreshingFloors)
            RoomsLoaded = LoadRoomsAsync(SelectedRoom?.Id);
    }

    private async Task LoadRoomsAsync(int? selectedRoomId)
    {
        await RunAsync(async mediator =>
        {
            if (SelectedFloor is null)
            {
                Rooms.Clear();
                SelectedRoom = null;
                return;
            }

            var rooms = await mediator.Send(new ListRoomsQuery(SelectedFloor.Id, [], [], [], null, null, [], null));
            var matching = await MatchingRoomIdsAsync(mediator);
            Rooms.Clear();
            foreach (var room in rooms.OrderBy(r => r.Number))
                Rooms.Add(new RoomTileViewModel(room, !matching.Contains(room.Id)));
            SelectedRoom = Rooms.FirstOrDefault(r => r.Id == selectedRoomId);
        });
    }

    /// <summary>The rooms of the floor that pass the selected chips and the search text (ListRoomsQuery).</summary>
    private async Task<HashSet<int>> MatchingRoomIdsAsync(IMediator mediator)
    {
        var roomTypeIds = RoomTypeChips.Where(c => c.IsSelected).Select(c => c.Id).ToList();
        var statuses = StatusChips.Where(c => c.IsSelected).Select(c => (HousekeepingStatus)c.Id).ToList();
        var text = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim();
        var rooms = await mediator.Send(new ListRoomsQuery(SelectedFloor!.Id, roomTypeIds, [], [], null, null, statuses, text));
        return rooms.Select(r => r.Id).ToHashSet();
    }

    /// <summary>Re-dims the tiles after a chip or the search text changed.</summary>
    public async Task ApplyFilterAsync()
    {
        if (SelectedFloor is null)
            return;
        await RunAsync(async mediator =>
        {
            var matching = await MatchingRoomIdsAsync(mediator);
            foreach (var tile in Rooms)
                tile.IsDimmed = !matching.Contains(tile.Id);
        });
    }

    partial void OnSearchTextChanged(string value) => _ = ApplyFilterAsync();

    [RelayCommand]
    private void SelectFloor(FloorSummary? floor) => SelectedFloor = floor;

    [RelayCommand]
    private Task ToggleChip(HotelFilterChipViewModel? chip)
    {
        if (chip is not null)
            chip.IsSelected = !chip.IsSelected;
        return ApplyFilterAsync();
    }

    [RelayCommand]
    private void SelectRoom(RoomTileViewModel? room) => SelectedRoom = room;

    partial void OnSelectedRoomChanged(RoomTileViewModel? value)
    {
        foreach (var tile in Rooms)
            tile.IsSelected = tile == value;
        RoomLoaded = LoadRoomDetailAsync(value);
    }

    private async Task LoadRoomDetailAsync(RoomTileViewModel? tile)
    {
        SelectedRoomDetail = null;
        SelectedRoomStay = null;
        if (tile is null)
            return;
        await RunAsync(async mediator =>
        {
            SelectedRoomDetail = await mediator.Send(new GetRoomDetailQuery(tile.Id));
            SelectedRoomStay = OpenStays.FirstOrDefault(s => s.RoomId == tile.Id);
        });
    }

    // ── Room actions ────────────────────────────────────────────────────

    /// <summary>Sets the selected room's housekeeping status (parameter: "Clean", "Dirty" or "OutOfOrder").</summary>
    [RelayCommand]
    private async Task SetHousekeeping(string? status)
    {
        ErrorMessage = null;
        if (SelectedRoom is not { } room || !Enum.TryParse<HousekeepingStatus>(status, out var target))
            return;
        await RunAsync(async mediator =>
        {
            var result = await mediator.Send(new SetHousekeepingStatusCommand(room.Id, target, $"Set to {target} on the hotel page", _cashierId));
            if (!result.Success)
                throw new InvalidOperationException(result.Error);
            StatusMessage = $"Room {room.Number} is now {status}.";
        });
        if (ErrorMessage is null)
            await RefreshAsync();
    }

    /// <summary>Stores a tile's new place after it was dragged on the map.</summary>
    public async Task<bool> MoveRoomAsync(RoomTileViewModel tile, double x, double y)
    {
        ErrorMessage = null;
        return await RunAsync(async mediator =>
        {
            await mediator.Send(new UpdateRoomPositionCommand(tile.Id, x, y, tile.Width, tile.Height, _cashierId));
            tile.PositionX = x;
            tile.PositionY = y;
        });
    }

    [RelayCommand]
    private async Task ArchiveRoom()
    {
        ErrorMessage = null;
        if (SelectedRoom is not { } room)
            return;
        if (!await RunAsync(async mediator =>
            {
                await mediator.Send(new ArchiveRoomCommand(room.Id, _cashierId));
                StatusMessage = $"Room {room.Number} archived.";
            }))
            return;
        SelectedRoom = null;
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task DeleteFloor()
    {
        ErrorMessage = null;
        if (SelectedFloor is not { } floor)
            return;
        if (!await RunAsync(async mediator =>
            {
                await mediator.Send(new DeleteFloorCommand(floor.Id, _cashierId));
                StatusMessage = $"Floor {floor.Name} deleted.";
            }))
            return;
        SelectedFloor = null;
        await RefreshAsync();
    }

    // ── Dialogs ─────────────────────────────────────────────────────────

    public FloorEditorViewModel CreateFloorEditor(bool edit) =>
        new(_serviceProvider, _cashierId, edit ? SelectedFloor?.Id : null, edit ? SelectedFloor : null);

    public async Task<RoomEditorViewModel> CreateRoomEditorAsync(bool edit)
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var roomTypes = await mediator.Send(new ListRoomTypesQuery());
        var bedTypes = await mediator.Send(new ListBedTypesQuery());
        var amenities = await mediator.Send(new ListAmenitiesQuery());
        var existing = edit ? SelectedRoomDetail : null;
        var floorId = existing?.FloorId ?? SelectedFloor!.Id;
        var floorName = existing?.FloorName ?? SelectedFloor!.Name;
        return new RoomEditorViewModel(_serviceProvider, _cashierId, floorId, floorName,
            roomTypes, bedTypes, amenities, existing?.Id, existing);
    }

    public DuplicateFloorViewModel CreateDuplicateFloor()
    {
        var floor = SelectedFloor!;
        var sourceRooms = Rooms.Select(r => new RoomListItem(r.Id, r.FloorId, floor.Name, r.Number, r.Name,
            r.RoomTypeId, r.RoomTypeName, r.Capacity, r.BedSummary, r.AmenityIcons, r.HousekeepingStatus, true,
            r.IsAccessible, r.PositionX, r.PositionY, r.Width, r.Height, r.Shape)).ToList();
        return new DuplicateFloorViewModel(_serviceProvider, _cashierId, floor.Id, floor.Name,
            Floors.Where(f => f.Id != floor.Id).ToList(), sourceRooms);
    }

    public AutoArrangeViewModel CreateAutoArrange() => new(_serviceProvider, _cashierId, SelectedFloor!.Id);

    public async Task<WalkInDialogViewModel> CreateWalkInAsync() =>
        new(_serviceProvider, _cashierId, await GetShiftIdAsync());

    public async Task<CheckoutDialogViewModel> CreateCheckoutAsync(int stayId) =>
        new(_serviceProvider, stayId, _cashierId, _cashierName, await GetShiftIdAsync());

    [RelayCommand]
    private async Task AddFloor()
    {
        if (await ShowAsync<bool?>(new FloorEditorDialog { DataContext = CreateFloorEditor(false) }) == true)
            await RefreshAsync();
    }

    [RelayCommand]
    private async Task EditFloor()
    {
        if (SelectedFloor is null)
            return;
        if (await ShowAsync<bool?>(new FloorEditorDialog { DataContext = CreateFloorEditor(true) }) == true)
            await RefreshAsync();
    }

    [RelayCommand]
    private async Task AddRoom()
    {
        if (SelectedFloor is null)
            return;
        if (await ShowAsync<bool?>(new RoomEditorDialog { DataContext = await CreateRoomEditorAsync(false) }) == true)
            await RefreshAsync();
    }

    [RelayCommand]
    private async Task EditRoom()
    {
        if (SelectedRoomDetail is null)
            return;
        if (await ShowAsync<bool?>(new RoomEditorDialog { DataContext = await CreateRoomEditorAsync(true) }) == true)
            await RefreshAsync();
    }

    [RelayCommand]
    private async Task DuplicateFloor()
    {
        if (SelectedFloor is null)
            return;
        if (await ShowAsync<bool?>(new DuplicateFloorDialog { DataContext = CreateDuplicateFloor() }) == true)
            await RefreshAsync();
    }

    [RelayCommand]
    private async Task AutoArrange()
    {
        if (SelectedFloor is null)
            return;
        if (await ShowAsync<bool?>(new AutoArrangeDialog { DataContext = CreateAutoArrange() }) == true)
            await RefreshAsync();
    }

    [RelayCommand]
    private async Task WalkIn()
    {
        if (await ShowAsync<bool?>(new WalkInDialog { DataContext = await CreateWalkInAsync() }) == true)
        {
            StatusMessage = "Guest checked in.";
            await RefreshAsync();
        }
    }

    /// <summary>Opens the folio / checkout of a stay (parameter: an open stay; none: the selected room's).</summary>
    [RelayCommand]
    private async Task OpenCheckout(OpenStayListItem? stay)
    {
        stay ??= SelectedRoomStay;
        if (stay is null)
            return;
        var result = await ShowAsync<CheckoutStayResponse?>(new CheckoutDialog { DataContext = await CreateCheckoutAsync(stay.StayId) });
        if (result is not null)
        {
            StatusMessage = $"Room {stay.RoomNumber} checked out: invoice {result.InvoiceNumber}, {result.TotalAmount:N2}.";
            if (Owner is { } owner)
                await ReceiptDialog.ShowAsync(owner, new ReceiptDialogModel("Checkout", result.InvoiceNumber,
                    result.TotalAmount, result.Journal, result.VerificationQRCode, result.FiscalInvoiceId), _serviceProvider);
        }
        await RefreshAsync();
    }

    private async Task<int> GetShiftIdAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var shift = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetCurrentShiftQuery(_cashierId));
        return shift?.ShiftId ?? 0;
    }

    private static Window? Owner =>
        Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner }
            ? owner
            : null;

    /// <summary>Shows a dialog over the main window (only under the desktop lifetime).</summary>
    private static async Task<T?> ShowAsync<T>(Window dialog) =>
        Owner is { } owner ? await dialog.ShowDialog<T?>(owner) : default;

    /// <summary>
    /// Runs a step with its own scope; a refusal or failure is shown in ErrorMessage (a step that
    /// succeeds leaves an earlier message, actions clear it first).
    /// </summary>
    private async Task<bool> RunAsync(Func<IMediator, Task> step)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            await step(scope.ServiceProvider.GetRequiredService<IMediator>());
            return true;
        }
        catch (ValidationException ex)
        {
            ErrorMessage = string.Join(" ", ex.Errors.Select(e => e.ErrorMessage).Distinct());
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        return false;
    }
}
