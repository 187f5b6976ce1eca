/*
 * Backs a dialog that adds or edits one room on a floor. The constructor fills the pick lists and
 * either copies an existing room's values into editable text fields or keeps the defaults, and it
 * always ends with at least one bed slot row. The user edits string-typed fields, which
 * SubmitAsync parses and checks in a fixed order, stopping at the first failure and putting a
 * message in ErrorMessage. If every check passes, it sends an update or a create command through a
 * mediator taken from a new DI scope, chosen by whether a room id was given. It returns a bool and
 * keeps IsSubmitting raised while the command runs.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Hotel.Catalog.Queries;
using JalteTia.Application.Hotel.Commands;
using JalteTia.Application.Hotel.Queries;
using JalteTia.Domain.Enums;
using JalteTia.ViewModels.Pages;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

public partial class RoomEditorViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private readonly int _floorId;
    /// <summary>
    /// A null id means add mode: it sets Title and makes SubmitAsync send a create command instead
    /// of an update.
    /// </summary>
    private readonly int? _roomId;

    public string Title => _roomId is null ? "Add Room" : "Edit Room";
    public string FloorName { get; }

    [ObservableProperty] private string _number;
    [ObservableProperty] private string _name;
    [ObservableProperty] private RoomTypeItem? _selectedRoomType;
    /// <summary>
    /// Numeric inputs are kept as strings and parsed only in SubmitAsync, so any text can be typed
    /// and is reported there.
    /// </summary>
    [ObservableProperty] private string _capacityText;
    [ObservableProperty] private string _sizeSqmText;
    [ObservableProperty] private bool _isAccessible;
    [ObservableProperty] private string _defaultNightlyRateText;
    [ObservableProperty] private MapShape _selectedShape;
    [ObservableProperty] private string _notes;
    [ObservableProperty] private string _positionXText;
    [ObservableProperty] private string _positionYText;
    [ObservableProperty] private string _widthText;
    [ObservableProperty] private string _heightText;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isSubmitting;

    public ObservableCollection<RoomTypeItem> RoomTypes { get; } = new();
    public ObservableCollection<BedTypeItem> BedTypes { get; } = new();
    public ObservableCollection<BedSlotRowViewModel> BedSlots { get; } = new();
    public ObservableCollection<AmenitySelectionViewModel> Amenities { get; } = new();
    /// <summary>
    /// Holds every MapShape value, for the shape picker.
    /// </summary>
    public Array Shapes { get; } = Enum.GetValues<MapShape>();

    public RoomEditorViewModel(
        IServiceProvider serviceProvider,
        int cashierId,
        int floorId,
        string floorName,
        IReadOnlyList<RoomTypeItem> roomTypes,
        IReadOnlyList<BedTypeItem> bedTypes,
        IReadOnlyList<AmenityItem> amenities,
        int? roomId,
        RoomDetail? existing)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _floorId = floorId;
        _roomId = roomId;
        FloorName = floorName;

        // These defaults are set on the backing fields and describe a new room; when an existing
        // room is given, they are overwritten below.
        _number = string.Empty;
        _name = string.Empty;
        _capacityText = "1";
        _sizeSqmText = string.Empty;
        _defaultNightlyRateText = "0";
        _selectedShape = MapShape.Rectangle;
        _notes = string.Empty;
        _positionXText = "0";
        _positionYText = "0";
        _widthText = "80";
        _heightText = "60";

        foreach (var t in roomTypes)
        {
            RoomTypes.Add(t);
        }

        foreach (var b in bedTypes)
        {
            BedTypes.Add(b);
        }

        // Ids of amenities already on the room; when adding, the set is empty, so every amenity
        // starts unselected.
        var amenitySet = existing?.Amenities.Select(a => a.AmenityId).ToHashSet() ?? new HashSet<int>();
        foreach (var a in amenities)
        {
            Amenities.Add(new AmenitySelectionViewModel(a, amenitySet.Contains(a.Id)));
        }

        if (existing is not null)
        {
            Number = existing.Number;
            Name = existing.Name ?? string.Empty;
            // Falls back to the first room type if the stored type is not in the list; with an
            // empty list this leaves null, which SubmitAsync rejects.
            SelectedRoomType = RoomTypes.FirstOrDefault(r => r.Id == existing.RoomTypeId)
                ?? RoomTypes.FirstOrDefault();
            CapacityText = existing.Capacity.ToString();
            // Invariant formatting: a size of 25.5 shows as "25.5" in any locale, and a missing
            // size becomes an empty field.
            SizeSqmText = existing.SizeSqm?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            IsAccessible = existing.IsAccessible;
            DefaultNightlyRateText = existing.DefaultNightlyRate.ToString(CultureInfo.InvariantCulture);
            SelectedShape = existing.Shape;
            Notes = existing.Notes ?? string.Empty;
            PositionXText = existing.PositionX.ToString(CultureInfo.InvariantCulture);
            PositionYText = existing.PositionY.ToString(CultureInfo.InvariantCulture);
            WidthText = existing.Width.ToString(CultureInfo.InvariantCulture);
            HeightText = existing.Height.ToString(CultureInfo.InvariantCulture);

            var row = 0;
            foreach (var slot in existing.BedSlots)
            {
                // An unknown bed type id gives a row with a null BedType, and SubmitAsync skips
                // such rows.
                var bedType = BedTypes.FirstOrDefault(b => b.Id == slot.BedTypeId);
                BedSlots.Add(new BedSlotRowViewModel(row++, bedType, slot.Count));
            }
        }
        else
        {
            SelectedRoomType = RoomTypes.FirstOrDefault();
        }

        // Covers both a new room and an existing room with no slots: one row is added with the
        // first bed type and a count of 1.
        if (BedSlots.Count == 0)
        {
            BedSlots.Add(new BedSlotRowViewModel(0, BedTypes.FirstOrDefault(), 1));
        }
    }

    [RelayCommand]
    private void AddBedSlot()
    {
        // The new row's index is the current row count; with two rows, the new one gets index 2.
        var nextRow = BedSlots.Count;
        BedSlots.Add(new BedSlotRowViewModel(nextRow, BedTypes.FirstOrDefault(), 1));
    }

    [RelayCommand]
    private void RemoveBedSlot(BedSlotRowViewModel? row)
    {
        // A null argument from the command binding is ignored.
        if (row is null)
        {
            return;
        }

        BedSlots.Remove(row);
    }

    public async Task<bool> SubmitAsync()
    {
        // Clears any earlier message, so a successful run leaves none.
        ErrorMessage = null;

        if (string.IsNullOrWhiteSpace(Number))
        {
            ErrorMessage = "Room number is required.";
            return false;
        }

        if (SelectedRoomType is null)
        {
            ErrorMessage = "Select a room type.";
            return false;
        }

        // Capacity must parse as an int of at least 1; "0" or "two" fails.
        if (!int.TryParse(CapacityText, out var capacity) || capacity < 1)
        {
            ErrorMessage = "Capacity must be a positive integer.";
            return false;
        }

        // Size is optional: a blank field stays null, and any other value must parse and be at
        // least 0.
        decimal? sizeSqm = null;
        if (!string.IsNullOrWhiteSpace(SizeSqmText))
        {
            if (!HotelPageViewModel.TryParseDecimal(SizeSqmText, out var parsedSize) || parsedSize < 0)
            {
                ErrorMessage = "Size must be a non-negative number.";
                return false;
            }

            sizeSqm = parsedSize;
        }

        if (!HotelPageViewModel.TryParseDecimal(DefaultNightlyRateText, out var rate) || rate < 0)
        {
            ErrorMessage = "Default night price must be a non-negative number.";
            return false;
        }

        // Positions only have to be numeric, so negative coordinates are accepted.
        if (!HotelPageViewModel.TryParseDecimal(PositionXText, out var posX) ||
            !HotelPageViewModel.TryParseDecimal(PositionYText, out var posY))
        {
            ErrorMessage = "Position must be numeric.";
            return false;
        }

        // Because || short-circuits, height is parsed only after width has passed.
        if (!HotelPageViewModel.TryParseDecimal(WidthText, out var width) || width <= 0 ||
            !HotelPageViewModel.TryParseDecimal(HeightText, out var height) || height <= 0)
        {
            ErrorMessage = "Width and height must be positive numbers.";
            return false;
        }

        var bedSlotInputs = new List<BedSlotInput>();
        // Rows with no bed type are skipped rather than rejected, but a row that has a type needs
        // a count of at least 1; if every row is untyped, the check below fails.
        foreach (var slotRow in BedSlots)
        {
            if (slotRow.BedType is null)
            {
                continue;
            }

            if (!int.TryParse(slotRow.CountText, out var slotCount) || slotCount < 1)
            {
                ErrorMessage = "Bed slot counts must be positive integers.";
                return false;
            }

            bedSlotInputs.Add(new BedSlotInput(slotRow.BedType.Id, slotCount));
        }

        if (bedSlotInputs.Count == 0)
        {
            ErrorMessage = "At least one bed slot is required.";
            return false;
        }

        // Only ticked amenities are sent, by id.
        var amenityIds = Amenities.Where(a => a.IsSelected).Select(a => a.Id).ToList();
        // A blank name or notes is sent as null, otherwise the trimmed text.
        var notesValue = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim();
        var nameValue = string.IsNullOrWhiteSpace(Name) ? null : Name.Trim();

        // Set before the send; the finally block clears it on every outcome, including exceptions.
        IsSubmitting = true;
        try
        {
            // Each submit gets its own scope, which is disposed when the try block ends, so
            // services resolved for this send live no longer than it.
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            if (_roomId is not null)
            {
                // The update carries the room id first and otherwise the same values as the
                // create; the parsed decimals for position and size are cast to double for the map
                // geometry.
                await mediator.Send(new UpdateRoomCommand(
                    _roomId.Value,
                    _floorId,
                    Number.Trim(),
                    nameValue,
                    SelectedRoomType.Id,
                    capacity,
                    sizeSqm,
                    IsAccessible,
                    bedSlotInputs,
                    amenityIds,
                    rate,
                    (double)posX,
                    (double)posY,
                    (double)width,
                    (double)height,
                    SelectedShape,
                    notesValue,
                    _cashierId));
            }
            else
            {
                await mediator.Send(new CreateRoomCommand(
                    _floorId,
                    Number.Trim(),
                    nameValue,
                    SelectedRoomType.Id,
                    capacity,
                    sizeSqm,
                    IsAccessible,
                    bedSlotInputs,
                    amenityIds,
                    rate,
                    (double)posX,
                    (double)posY,
                    (double)width,
                    (double)height,
                    SelectedShape,
                    notesValue,
                    _cashierId));
            }

            // True is returned only after the command completes without throwing.
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the send is shown as its message in the dialog, and false is
            // returned.
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            IsSubmitting = false;
        }
    }
}
