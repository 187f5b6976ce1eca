using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentValidation;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Hotel.Catalog.Commands;
using JalteTia.Application.Hotel.Catalog.Queries;
using JalteTia.Application.Hotel.Stays.Commands;
using JalteTia.Application.Products.Commands;
using JalteTia.Application.Shifts.Commands;
using JalteTia.Domain.Enums;
using JalteTia.Infrastructure.Hotel;
using JalteTia.ViewModels;
using JalteTia.ViewModels.Dialogs;
using JalteTia.ViewModels.Pages;
using JalteTia.Views.Dialogs;
using JalteTia.Views.Pages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static JalteTia.Tests.TestHost;

namespace JalteTia.Tests;

/// <summary>
/// The hotel (Pro module "Hotel" + Hotel.ModeEnabled): driven from the first line behind the gate,
/// i.e. the page and dialog view models built from the program's composition.
/// </summary>
public class HotelTests
{
    private const string ManagerPin = "4711";

    private sealed record Hotel(TestHost Host, HotelPageViewModel Page, int CashierId, int ShiftId);

    /// <summary>
    /// An admin with an open shift, hotel mode on, the default catalogs, and floor "First" with
    /// rooms 101, 102 (Standard, 50.00) and 103, 104 (Deluxe, 80.00) made with the floor and room editors.
    /// </summary>
    private static async Task<Hotel> OpenHotelAsync(TestHost host)
    {
        await host.PointAtStandIns();
        await host.Services.GetRequiredService<ISdcStatusMonitor>().RefreshAsync();
        var manager = await host.Send(new CreateCashierCommand("Mara", ManagerPin, CashierRole.Admin));
        var shift = await host.Send(new OpenShiftCommand(manager.Id, 100m));
        await host.SetSetting(SettingKeys.HotelModeEnabled, "true");
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IHotelCatalogSeeder>().SeedIfNeededAsync();

        var floor = new FloorEditorViewModel(host.Services, manager.Id, null, null) { Name = "First", SortOrderText = "1" };
        Assert.True(await floor.SubmitAsync(), floor.ErrorMessage);
        var page = new HotelPageViewModel(host.Services, manager.Id);
        await page.Loaded;
        foreach (var (number, type, rate) in new[] { ("101", "Standard", "50"), ("102", "Standard", "50"), ("103", "Deluxe", "80"), ("104", "Deluxe", "80") })
            Assert.True(await AddRoomAsync(page, number, type, rate));
        await page.RefreshAsync();
        return new Hotel(host, page, manager.Id, shift.ShiftId);
    }

    private static async Task<bool> AddRoomAsync(HotelPageViewModel page, string number, string type, string rate)
    {
        var editor = await page.CreateRoomEditorAsync(false);
        editor.Number = number;
        editor.SelectedRoomType = editor.RoomTypes.Single(t => t.Name == type);
        editor.DefaultNightlyRateText = rate;
        editor.CapacityText = "2";
        editor.BedSlots[0].BedType = editor.BedTypes.Single(b => b.Name == "Double");
        editor.Amenities.Single(a => a.Name == "Free WiFi").IsSelected = true;
        var ok = await editor.SubmitAsync();
        Assert.True(ok || editor.ErrorMessage is not null);
        return ok;
    }

    private static async Task<int> CheckInAsync(Hotel hotel, string room, int nights, int arrivalDaysAgo = 0)
    {
        var walkIn = await hotel.Page.CreateWalkInAsync();
        await Until(() => walkIn.AvailableRooms.Any(r => r.Number == room));
        walkIn.SelectedRoom = walkIn.AvailableRooms.Single(r => r.Number == room);
        walkIn.GuestName = "Ivo Ivić";
        walkIn.DocumentNumber = "P1234567";
        walkIn.ArrivalDate = DateTime.Today.AddDays(-arrivalDaysAgo);
        walkIn.ExpectedDepartureDate = DateTime.Today.AddDays(nights - arrivalDaysAgo);
        Assert.True(await walkIn.SubmitAsync(), walkIn.ErrorMessage);
        await hotel.Page.RefreshAsync();
        return hotel.Page.OpenStays.Single(s => s.RoomNumber == room).StayId;
    }

    private static async Task<CheckoutDialogViewModel> FolioAsync(Hotel hotel, int stayId)
    {
        var folio = await hotel.Page.CreateCheckoutAsync(stayId);
        await Until(() => folio.Detail is not null);
        return folio;
    }

    [Fact]
    public async Task Walk_in_opens_a_stay_and_an_open_folio_with_each_night_priced_by_the_rate_resolver()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        // Behind the gates: the unlicensed program (Lite) shows no hotel page.
        Assert.DoesNotContain(await ShellViewModel.GetAvailablePagesAsync(host.Services), p => p.Key == "hotel");

        var stayId = await CheckInAsync(hotel, "103", nights: 2);

        var stay = hotel.Page.OpenStays.Single();
        Assert.Equal(("Ivo Ivić", 160m, 2), (stay.CustomerName, stay.FolioTotal, stay.NightsPosted));
        var folio = host.Query(db => db.Folios.Include(f => f.Items).Include(f => f.Stay).Single());
        Assert.Equal((FolioStatus.Open, StayStatus.Open, stayId), (folio.Status, folio.Stay.Status, folio.StayId));
        using var scope = host.Services.CreateScope();
        var resolver = scope.ServiceProvider.GetRequiredService<IRateResolver>();
        Assert.Equal([DateTime.Today, DateTime.Today.AddDays(1)], folio.Items.Select(i => i.NightDate!.Value).Order());
        foreach (var night in folio.Items)
            Assert.Equal(await resolver.ResolveRateForNightAsync(stay.RoomId, stayId, night.NightDate!.Value), night.LineTotal);
        // The occupied room is no longer offered for check-in.
        var next = await hotel.Page.CreateWalkInAsync();
        await Until(() => next.AvailableRooms.Count == 3);
        Assert.DoesNotContain(next.AvailableRooms, r => r.Number == "103");
    }

    [Fact]
    public async Task Walk_in_without_a_guest_document_number_is_refused()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        var walkIn = await hotel.Page.CreateWalkInAsync();
        await Until(() => walkIn.AvailableRooms.Count == 4);
        walkIn.GuestName = "Ana";
        Assert.False(await walkIn.SubmitAsync());
        Assert.Equal("Document number is required.", walkIn.ErrorMessage);

        var guest = new WalkInGuestInput("Ana", null, null, null, null, DocumentType.DNI, "");
        var refused = await Assert.ThrowsAsync<ValidationException>(() => host.Send(new CheckInWalkInCommand(
            walkIn.AvailableRooms[0].RoomId, guest, DateTime.Today, DateTime.Today.AddDays(1), 1, 0, null, hotel.CashierId, hotel.ShiftId, null)));
        Assert.Contains(refused.Errors, e => e.PropertyName == "Guest.DocumentNumber");
        Assert.Empty(host.Query(db => db.Stays.ToList()));
    }

    [Fact]
    public async Task Rate_override_prices_the_night_posted_after_it()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        // Arrived three days ago, expected to leave yesterday: two nights posted at check-in, the guest stays on.
        var stayId = await CheckInAsync(hotel, "101", nights: 2, arrivalDaysAgo: 3);

        var noManager = await Assert.ThrowsAsync<ValidationException>(() =>
            host.Send(new UpdateStayRateOverrideCommand(stayId, 35m, "Long stay", hotel.CashierId, 0, "")));
        Assert.Contains(noManager.Errors, e => e.PropertyName == "ManagerCashierId");
        await host.Send(new UpdateStayRateOverrideCommand(stayId, 35m, "Long stay", hotel.CashierId, hotel.CashierId, "Mara"));

        // The night audit posts the night the guest stayed on, priced by the resolver: the override.
        Assert.Equal(1, await host.Services.GetRequiredService<AccommodationPostingService>().PostDueNightsAsync(DateTime.UtcNow));
        var folio = await FolioAsync(hotel, stayId);
        Assert.Equal(35m, folio.Detail!.RateOverride);
        Assert.Equal([50m, 50m, 35m], folio.Detail.FolioLines.OrderBy(l => l.Id).Select(l => l.LineTotal));
        Assert.Equal(135m, folio.Detail.FolioTotal);
    }

    [AvaloniaFact]
    public async Task The_rate_override_box_in_System_settings_makes_the_checkout_offer_the_override()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        var stayId = await CheckInAsync(hotel, "101", nights: 1);
        Assert.False((await FolioAsync(hotel, stayId)).RateOverridesEnabled);

        var system = new SystemSectionViewModel(host.Services);
        var window = new Window { Content = new SystemSettingsView { DataContext = system } };
        window.Show();
        await Until(() => system.HotelModeEnabled);
        window.GetVisualDescendants().OfType<CheckBox>().Single().IsChecked = true;
        await system.SaveCommand.ExecuteAsync(null);
        window.Close();
        Assert.Equal("true", await host.Setting("Hotel.RateOverridesEnabled"));
        Assert.True((await FolioAsync(hotel, stayId)).RateOverridesEnabled);
    }

    [AvaloniaFact]
    public async Task Folio_takes_room_service_and_an_adjustment_and_loses_a_removed_line_behind_the_manager_PIN()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        var category = await host.Send(new CreateCategoryCommand("Bar", null, 1));
        await host.Send(new CreateProductCommand("Beer", null, null, 3.50m, "A", "kom", category.Id, false, 0m, null));
        var stayId = await CheckInAsync(hotel, "102", nights: 1);
        var folio = await FolioAsync(hotel, stayId);
        var dialog = new CheckoutDialog { DataContext = folio };
        dialog.Show();
        try
        {
            Assert.Same(dialog, folio.OwnerWindow);

            // Room service: the picker posts two beers to the folio.
            var posting = folio.OpenAddRoomServiceCommand.ExecuteAsync(null);
            var roomService = await OwnedAsync<RoomServiceLineDialog>(dialog);
            var picker = (RoomServiceLineDialogViewModel)roomService.DataContext!;
            await Until(() => picker.AvailableProducts.Count == 1);
            picker.PickProductCommand.Execute(picker.AvailableProducts[0]);
            picker.PickProductCommand.Execute(picker.AvailableProducts[0]);
            Assert.True(await picker.SubmitAsync(), picker.ErrorMessage);
            roomService.Close(true);
            await posting;
            Assert.Equal(57m, folio.Detail!.FolioTotal);

            // Adjustment: a credit of 5.00, posted once a manager PIN approves it.
            var adjusting = folio.OpenAddAdjustmentCommand.ExecuteAsync(null);
            var adjustment = await OwnedAsync<AdjustmentDialog>(dialog);
            var form = (AdjustmentDialogViewModel)adjustment.DataContext!;
            (form.Description, form.UnitPriceText, form.IsCredit, form.Reason) = ("Late checkout goodwill", "5", true, "Noise");
            Assert.True(form.TryBuildData(out var data));
            adjustment.Close(data);
            await adjusting;
            Assert.True(folio.ManagerPinDialog.IsOpen);
            folio.ManagerPinDialog.Pin = ManagerPin;
            await folio.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
            await Until(() => folio.Detail!.FolioTotal == 52m);

            // Removal of the beers, behind the PIN: the line stays, inactive, and leaves the total.
            var beer = folio.VisibleFolioLines.Single(l => l.Kind == FolioItemKind.RoomService);
            folio.RequestRemoveLineCommand.Execute(beer.Id);
            Assert.True(folio.IsConfirmRemoveVisible);
            folio.ConfirmRemoveLineCommand.Execute(null);
            folio.ManagerPinDialog.Pin = ManagerPin;
            await folio.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
            await Until(() => folio.Detail!.FolioTotal == 45m);
            Assert.DoesNotContain(folio.VisibleFolioLines, l => l.Id == beer.Id);
            folio.ShowRemoved = true;
            Assert.False(folio.VisibleFolioLines.Single(l => l.Id == beer.Id).IsActive);
            Assert.Equal(45m, (await host.Send(new Application.Hotel.Stays.Queries.GetOpenStaysQuery())).Single().FolioTotal);
        }
        finally
        {
            dialog.Close();
        }
    }

    private static async Task<T> OwnedAsync<T>(Window owner) where T : Window
    {
        await Until(() => owner.OwnedWindows.OfType<T>().Any());
        Dispatcher.UIThread.RunJobs();
        return owner.OwnedWindows.OfType<T>().Single();
    }

    [Fact]
    public async Task Checkout_fiscalizes_the_folio_total_on_the_SDC_closes_the_stay_and_sends_the_room_to_cleaning()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        var stayId = await CheckInAsync(hotel, "104", nights: 2);
        var folioId = host.Query(db => db.Folios.Single().Id);
        await host.Send(new Application.Hotel.Folio.Commands.AddFolioAdjustmentCommand(
            folioId, "Minibar", 2m, 4.50m, "A", "Minibar count", hotel.CashierId, hotel.CashierId, "Mara", hotel.ShiftId));
        var folio = await FolioAsync(hotel, stayId);
        Assert.Equal(169m, folio.Detail!.FolioTotal);

        folio.IsCardSelected = true;
        Assert.True(await folio.SubmitAsync(), folio.ErrorMessage);

        var result = folio.Result!;
        Assert.StartsWith("STNDIN01-", result.InvoiceNumber);
        Assert.Equal(169m, result.TotalAmount);
        var invoice = host.Query(db => db.FiscalInvoices.Single());
        Assert.Equal((stayId, 169m, "Card 169.00"), (invoice.StayId!.Value, invoice.TotalAmount, invoice.PaymentSummary));
        Assert.All(host.Query(db => db.FolioItems.ToList()), item => Assert.Equal(invoice.Id, item.InvoiceId));
        var stay = host.Query(db => db.Stays.Include(s => s.Folio).Include(s => s.Room).Single());
        Assert.Equal((StayStatus.CheckedOut, FolioStatus.Settled, HousekeepingStatus.Dirty),
            (stay.Status, stay.Folio.Status, stay.Room.HousekeepingStatus));
        await hotel.Page.RefreshAsync();
        Assert.Empty(hotel.Page.OpenStays);
        Assert.Equal(HousekeepingStatus.Dirty, hotel.Page.Rooms.Single(r => r.Number == "104").HousekeepingStatus);
        // A second checkout of the same stay is refused.
        Assert.False(await folio.SubmitAsync());
    }

    [Fact]
    public async Task Sale_screen_charges_the_cart_to_a_room()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        var category = await host.Send(new CreateCategoryCommand("Bar", null, 1));
        await host.Send(new CreateProductCommand("Wine", null, null, 12m, "A", "kom", category.Id, false, 0m, null));
        await CheckInAsync(hotel, "101", nights: 1);

        var sale = new PosProductGridPageViewModel(host.Services, hotel.CashierId);
        await sale.Loaded;
        Assert.False(sale.IsChargeToRoomAvailable); // Lite: the hotel gate is closed
        sale.SelectProductCommand.Execute(sale.Products.Single(p => p.ProductName == "Wine"));
        sale.SelectProductCommand.Execute(sale.Products.Single(p => p.ProductName == "Wine"));
        var picker = await sale.CreateChargeToRoomAsync();
        await Until(() => picker.Stays.Count == 1);
        Assert.Equal(24m, picker.CartTotal);
        Assert.False(await picker.SubmitAsync());
        picker.SelectedStay = picker.Stays[0];
        Assert.True(await picker.SubmitAsync(), picker.ErrorMessage);

        var line = host.Query(db => db.FolioItems.Single(i => i.Kind == FolioItemKind.RoomService));
        Assert.Equal(("Wine", 2m, 24m), (line.Description, line.Quantity, line.LineTotal));
        sale.Detach();
    }

    [Fact]
    public async Task Rooms_are_created_and_updated_with_bed_slots_and_amenities()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        Assert.False(await AddRoomAsync(hotel.Page, "101", "Standard", "50")); // number taken on the floor

        hotel.Page.SelectRoomCommand.Execute(hotel.Page.Rooms.Single(r => r.Number == "101"));
        await hotel.Page.RoomLoaded;
        var detail = hotel.Page.SelectedRoomDetail!;
        Assert.Equal([("Double", 1)], detail.BedSlots.Select(b => (b.BedTypeName, b.Count)));
        Assert.Equal(["Free WiFi"], detail.Amenities.Select(a => a.Name));

        var editor = await hotel.Page.CreateRoomEditorAsync(true);
        Assert.Equal(("Edit Room", "101"), (editor.Title, editor.Number));
        Assert.True(HotelPageViewModel.TryParseDecimal(editor.DefaultNightlyRateText, out var rate) && rate == 50m);
        editor.AddBedSlotCommand.Execute(null);
        editor.BedSlots[1].BedType = editor.BedTypes.Single(b => b.Name == "Single");
        editor.BedSlots[1].CountText = "2";
        editor.Amenities.Single(a => a.Name == "Free WiFi").IsSelected = false;
        editor.Amenities.Single(a => a.Name == "Safe").IsSelected = true;
        editor.CapacityText = "4";
        editor.Name = "Garden";
        Assert.True(await editor.SubmitAsync(), editor.ErrorMessage);

        await hotel.Page.RefreshAsync();
        await hotel.Page.RoomLoaded;
        detail = hotel.Page.SelectedRoomDetail!;
        Assert.Equal(("Garden", 4), (detail.Name, detail.Capacity));
        Assert.Equal([("Double", 1), ("Single", 2)], detail.BedSlots.Select(b => (b.BedTypeName, b.Count)).OrderBy(b => b.Item1));
        Assert.Equal(["Safe"], detail.Amenities.Select(a => a.Name));
        Assert.Contains("Single", hotel.Page.SelectedRoom!.BedSummary);
    }

    [Fact]
    public async Task Housekeeping_filters_and_floor_admin_on_the_hotel_page()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        var page = hotel.Page;
        Assert.Equal(["101", "102", "103", "104"], page.Rooms.Select(r => r.Number));

        page.SelectRoomCommand.Execute(page.Rooms[0]);
        await page.SetHousekeepingCommand.ExecuteAsync("Dirty");
        Assert.Equal((HousekeepingStatus.Dirty, 1), (page.Rooms[0].HousekeepingStatus, page.SelectedFloor!.DirtyCount));
        await page.ToggleChipCommand.ExecuteAsync(page.StatusChips.Single(c => c.Label == "Dirty"));
        Assert.Equal(["102", "103", "104"], page.Rooms.Where(r => r.IsDimmed).Select(r => r.Number));
        await page.ToggleChipCommand.ExecuteAsync(page.StatusChips.Single(c => c.Label == "Dirty"));
        await page.ToggleChipCommand.ExecuteAsync(page.RoomTypeChips.Single(c => c.Label == "Deluxe"));
        Assert.Equal(["101", "102"], page.Rooms.Where(r => r.IsDimmed).Select(r => r.Number));
        await page.SetHousekeepingCommand.ExecuteAsync("Clean");
        Assert.Equal((HousekeepingStatus.Clean, 0), (page.Rooms[0].HousekeepingStatus, page.SelectedFloor!.DirtyCount));

        var arrange = page.CreateAutoArrange();
        arrange.ColumnsPerRowText = "2";
        Assert.True(await arrange.SubmitAsync(), arrange.ErrorMessage);
        await page.RefreshAsync();
        Assert.Equal([(20d, 20d), (110d, 20d), (20d, 90d), (110d, 90d)], page.Rooms.Select(r => (r.PositionX, r.PositionY)));
        Assert.True(await page.MoveRoomAsync(page.Rooms[3], 300, 40));

        var second = new FloorEditorViewModel(host.Services, hotel.CashierId, null, null) { Name = "Second", SortOrderText = "2" };
        Assert.True(await second.SubmitAsync());
        await page.RefreshAsync();
        var duplicate = page.CreateDuplicateFloor();
        duplicate.Rows[0].TargetNumber = "201";
        Assert.True(await duplicate.SubmitAsync(), duplicate.ErrorMessage);
        page.SelectFloorCommand.Execute(page.Floors.Single(f => f.Name == "Second"));
        await page.RoomsLoaded;
        Assert.Equal(["102 (copy)", "103 (copy)", "104 (copy)", "201"], page.Rooms.Select(r => r.Number).Order());
        Assert.Equal((300d, 40d), page.Rooms.Where(r => r.Number == "104 (copy)").Select(r => (r.PositionX, r.PositionY)).Single());

        await page.DeleteFloorCommand.ExecuteAsync(null);
        Assert.Equal("Cannot delete a floor that has active rooms.", page.ErrorMessage);
        page.SelectRoomCommand.Execute(page.Rooms[0]);
        await page.ArchiveRoomCommand.ExecuteAsync(null);
        Assert.Equal(3, page.Rooms.Count);
    }

    [AvaloniaFact]
    public async Task Hotel_catalogs_are_created_and_archived_behind_the_manager_PIN_and_reordered()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        var section = new HotelSettingsSectionViewModel(host.Services, hotel.CashierId);
        await Until(() => section.RoomTypes.Count == 9 && section.Amenities.Count == 14);

        section.NewRoomTypeName = "Penthouse";
        section.AddRoomTypeCommand.Execute(null);
        Assert.True(section.ManagerPinDialog.IsOpen);
        section.ManagerPinDialog.Pin = ManagerPin;
        await section.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        await Until(() => section.RoomTypes.Any(t => t.Name == "Penthouse"));
        Assert.Equal(9, section.RoomTypes.Single(t => t.Name == "Penthouse").SortOrder);

        section.NewBedTypeName = "Crib";
        section.NewBedTypeSleepCapacity = 1;
        section.AddBedTypeCommand.Execute(null);
        section.ManagerPinDialog.Pin = ManagerPin;
        await section.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        await Until(() => section.BedTypes.Any(t => t is { Name: "Crib", SleepCapacity: 1 }));

        section.ArchiveAmenityCommand.Execute(section.Amenities.Single(a => a.Name == "Telephone"));
        section.ManagerPinDialog.Pin = ManagerPin;
        await section.ManagerPinDialog.VerifyCommand.ExecuteAsync(null);
        await Until(() => section.Amenities.Count == 13);
        Assert.Equal("Archived amenity 'Telephone'.", section.StatusMessage);

        var types = await host.Send(new ListRoomTypesQuery());
        var reversed = types.Select(t => t.Id).Reverse().ToList();
        await host.Send(new ReorderRoomTypesCommand(hotel.CashierId, reversed));
        Assert.Equal(reversed, (await host.Send(new ListRoomTypesQuery())).Select(t => t.Id));
        var amenities = await host.Send(new ListAmenitiesQuery());
        await host.Send(new ReorderAmenitiesCommand(hotel.CashierId, [amenities[^1].Id]));
        Assert.Equal(amenities[^1].Id, (await host.Send(new ListAmenitiesQuery()))[0].Id);
        await host.Send(new UpdateBedTypeCommand(section.BedTypes.Single(b => b.Name == "Crib").Id, "Baby crib", 1, hotel.CashierId));
        Assert.Contains(await host.Send(new ListBedTypesQuery()), b => b.Name == "Baby crib");
    }

    [AvaloniaFact]
    public async Task Hotel_page_and_catalog_section_open_headless_with_their_templates()
    {
        using var host = new TestHost();
        var hotel = await OpenHotelAsync(host);
        var section = new HotelSettingsSectionViewModel(host.Services, hotel.CashierId);
        await Until(() => section.RoomTypes.Count == 9);
        var window = new Window { Content = new HotelPageView { DataContext = hotel.Page }, Width = 1400, Height = 900 };
        window.Show();
        try
        {
            Dispatcher.UIThread.RunJobs();
            var tiles = window.GetVisualDescendants().OfType<Border>().Where(b => b.Classes.Contains("tile")).ToList();
            Assert.Equal(4, tiles.Count);
            Assert.Contains(window.GetVisualDescendants().OfType<Button>(), b => b.Command == hotel.Page.ToggleChipCommand);

            window.Content = new HotelSettingsSectionView { DataContext = section };
            Dispatcher.UIThread.RunJobs();
            var archive = window.GetVisualDescendants().OfType<Button>()
                .Where(b => b.Command == section.ArchiveRoomTypeCommand).ToList();
            // The rows (built by the section's row builders) carry their item to the archive command.
            Assert.NotEmpty(archive);
            Assert.IsType<RoomTypeItem>(archive[0].CommandParameter);
        }
        finally
        {
            window.Close();
        }
    }
}
