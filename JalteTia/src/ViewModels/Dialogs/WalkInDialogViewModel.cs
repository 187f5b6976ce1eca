/*
 * Backs the walk-in check-in dialog. The constructor starts loading available rooms through
 * MediatR in a fresh DI scope, and any failure lands in ErrorMessage. FilteredRooms and
 * GuestCountSummary are computed properties, so the generated change hooks raise their
 * notifications by hand whenever the search text, selected room or guest counts change.
 * SubmitAsync checks the bound text and date fields in a fixed order, stops at the first failure
 * with a message, and only then builds and sends a CheckInWalkInCommand.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Application.Hotel.Stays.Commands;
using JalteTia.Application.Hotel.Stays.Queries;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

public partial class WalkInDialogViewModel : ObservableObject
{
    /// <summary>
    /// A new scope is created for each load and submit, so the mediator and its dependencies live
    /// only for that single operation.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// The cashier and shift ids are passed unchanged into the check-in command.
    /// </summary>
    private readonly int _cashierId;
    private readonly int _shiftId;

    public ObservableCollection<AvailableRoom> AvailableRooms { get; } = [];
    public ObservableCollection<DocumentType> DocumentTypes { get; } = new(Enum.GetValues<DocumentType>());

    [ObservableProperty] private AvailableRoom? _selectedRoom;
    [ObservableProperty] private DocumentType _selectedDocumentType = DocumentType.DNI;
    [ObservableProperty] private string _roomSearchText = string.Empty;

    /// <summary>
    /// GuestCountSummary compares the guest count with the selected room's capacity, so it must be
    /// renamed as changed whenever the room changes.
    /// </summary>
    partial void OnSelectedRoomChanged(AvailableRoom? value) => OnPropertyChanged(nameof(GuestCountSummary));

    /// <summary>
    /// FilteredRooms has no backing field, so bound lists only re-query it when this notification
    /// is raised.
    /// </summary>
    partial void OnRoomSearchTextChanged(string value) => OnPropertyChanged(nameof(FilteredRooms));

    public IEnumerable<AvailableRoom> FilteredRooms
    {
        get
        {
            if (string.IsNullOrWhiteSpace(RoomSearchText))
                return AvailableRooms;

            // The match is a case-insensitive substring on number, type name or the optional name;
            // for example "sui" matches a room whose type is "Suite". A null Name counts as no
            // match.
            return AvailableRooms.Where(r =>
                r.Number.Contains(RoomSearchText, StringComparison.OrdinalIgnoreCase) ||
                r.RoomTypeName.Contains(RoomSearchText, StringComparison.OrdinalIgnoreCase) ||
                (r.Name?.Contains(RoomSearchText, StringComparison.OrdinalIgnoreCase) ?? false));
        }
    }

    [ObservableProperty] private DateTimeOffset? _arrivalDate = DateTime.Today;
    [ObservableProperty] private DateTimeOffset? _expectedDepartureDate = DateTime.Today.AddDays(1);
    /// <summary>
    /// Guest counts are kept as text so the input box can hold anything while typing. They are
    /// parsed in GuestCountSummary and again in SubmitAsync.
    /// </summary>
    [ObservableProperty] private string _adultCountText = "1";
    [ObservableProperty] private string _childCountText = "0";

    partial void OnAdultCountTextChanged(string value) => OnPropertyChanged(nameof(GuestCountSummary));

    partial void OnChildCountTextChanged(string value) => OnPropertyChanged(nameof(GuestCountSummary));

    public string GuestCountSummary
    {
        get
        {
            // A failed parse leaves the value at 0, so text that does not parse counts as zero
            // guests; for example "2" adults and "x" children gives 2 guests.
            int.TryParse(AdultCountText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var a);
            int.TryParse(ChildCountText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var c);
            var guests = a + c;

            if (SelectedRoom is null)
                return $"{guests} guests";

            // Example: 3 guests in a room with capacity 4 gives "3 guests · within capacity (4)";
            // 5 guests gives the "exceeds" text.
            if (guests <= SelectedRoom.Capacity)
                return $"{guests} guests · within capacity ({SelectedRoom.Capacity})";

            return $"{guests} guests · exceeds room capacity ({SelectedRoom.Capacity})";
        }
    }

    [ObservableProperty] private string _guestName = string.Empty;
    [ObservableProperty] private string _phone = string.Empty;
    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private DateTimeOffset? _dateOfBirth;
    [ObservableProperty] private string _nationality = string.Empty;
    [ObservableProperty] private string _documentNumber = string.Empty;
    [ObservableProperty] private string _nightlyRateOverrideText = string.Empty;
    [ObservableProperty] private string _notes = string.Empty;

    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isSubmitting;

    public WalkInDialogViewModel(IServiceProvider serviceProvider, int cashierId, int shiftId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _shiftId = shiftId;
        // The task is discarded, so the constructor does not wait for it. LoadRoomsAsync catches
        // its own exceptions and reports them through ErrorMessage.
        _ = LoadRoomsAsync();
    }

    public async Task LoadRoomsAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var rooms = await mediator.Send(new GetAvailableRoomsQuery());

            // The collection is cleared before it is refilled, so calling this again does not
            // duplicate rooms.
            AvailableRooms.Clear();
            foreach (var r in rooms)
                AvailableRooms.Add(r);

            // An existing selection is kept. The first room is picked only when nothing is
            // selected, and the selection stays null when the query returns no rooms.
            SelectedRoom ??= AvailableRooms.FirstOrDefault();
            // Adding items does not notify FilteredRooms itself, so it is raised once after the
            // refill.
            OnPropertyChanged(nameof(FilteredRooms));
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    public async Task<bool> SubmitAsync()
    {
        // The old message is cleared first, so a message from an earlier attempt does not remain
        // after this one succeeds.
        ErrorMessage = null;

        if (SelectedRoom is null)
        {
            ErrorMessage = "Pick a room.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(GuestName))
        {
            ErrorMessage = "Guest name is required.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(DocumentNumber))
        {
            ErrorMessage = "Document number is required.";
            return false;
        }

        if (ArrivalDate is null)
        {
            ErrorMessage = "Arrival date is required.";
            return false;
        }

        if (ExpectedDepartureDate is null)
        {
            ErrorMessage = "Expected departure is required.";
            return false;
        }

        // Taking `.Date` drops the time of day, so dates are compared by calendar day and a
        // same-day departure is rejected.
        var arrival = ArrivalDate.Value.Date;
        var departure = ExpectedDepartureDate.Value.Date;
        if (departure <= arrival)
        {
            ErrorMessage = "Expected departure must be after arrival.";
            return false;
        }

        // Text such as "-1" parses successfully but still fails the at-least-one check.
        if (!int.TryParse(AdultCountText, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var adultCount) || adultCount < 1)
        {
            ErrorMessage = "Adults must be at least 1.";
            return false;
        }

        if (!int.TryParse(ChildCountText, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var childCount) || childCount < 0)
        {
            ErrorMessage = "Children must be a non-negative integer.";
            return false;
        }

        var totalGuests = adultCount + childCount;
        // Capacity is enforced here even though the summary only warns. For example, 2 adults and
        // 2 children in a room of capacity 3 are rejected.
        if (totalGuests > SelectedRoom.Capacity)
        {
            ErrorMessage = $"Room {SelectedRoom.Number} holds up to {SelectedRoom.Capacity} guests. You entered {totalGuests}. Pick a larger room.";
            return false;
        }

        decimal? nightlyOverride = null;
        if (!string.IsNullOrWhiteSpace(NightlyRateOverrideText))
        {
            // The comma is swapped for a dot so that "85,50" parses as 85.50 under the invariant
            // culture.
            if (!decimal.TryParse(NightlyRateOverrideText.Replace(',', '.'),
                    System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var parsed) || parsed < 0)
            {
                ErrorMessage = "Night price override must be a non-negative number.";
                return false;
            }
            nightlyOverride = parsed;
        }

        // IsSubmitting is set only after every check has passed, and the finally block always
        // resets it.
        IsSubmitting = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            // Blank optional fields become null, and nationality is trimmed and upper-cased, so "
            // es " is sent as "ES".
            var guest = new WalkInGuestInput(
                Name: GuestName.Trim(),
                Phone: string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim(),
                Email: string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
                DateOfBirth: DateOfBirth?.DateTime,
                Nationality: string.IsNullOrWhiteSpace(Nationality) ? null : Nationality.Trim().ToUpperInvariant(),
                DocumentType: SelectedDocumentType,
                DocumentNumber: DocumentNumber.Trim());

            var command = new CheckInWalkInCommand(
                RoomId: SelectedRoom.RoomId,
                Guest: guest,
                ArrivalUtc: DateTime.SpecifyKind(arrival, DateTimeKind.Utc),
                ExpectedDepartureUtc: DateTime.SpecifyKind(departure, DateTimeKind.Utc),
                AdultCount: adultCount,
                ChildCount: childCount,
                NightlyRateOverride: nightlyOverride,
                CashierId: _cashierId,
                ShiftId: _shiftId,
                Notes: string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim());

            // The result is not read; success means only that no exception was thrown.
            await mediator.Send(command);
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the mediator pipeline is shown to the user as its message, and
            // the dialog reports failure.
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            IsSubmitting = false;
        }
    }
}
