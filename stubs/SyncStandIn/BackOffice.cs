// Stand-in for the sync back office (stubs/SyncStandIn), not the real back office: what it holds for
// its one store and the one device activated with its registration code. The data it serves is
// kept as delta feeds (each row stamped with the time of its last change); what the device pushes
// is kept as received, by kind. All members are used under Lock.
using System.Security.Cryptography;
using JalteTia.Application.Sync;
using JalteTia.Domain.Enums;

namespace SyncStandIn;

/// <summary>One delta feed: rows by key, each stamped with the back office time of its last change.</summary>
public sealed class Feed<T>(Func<T, object> key)
{
    private readonly Dictionary<object, (T Item, DateTime Stamp)> _rows = new();

    public void Put(T item, DateTime stamp) => _rows[key(item)] = (item, stamp);

    public T? Find(object id) => _rows.TryGetValue(id, out var row) ? row.Item : default;

    /// <summary>Rows changed after <paramref name="since"/> (all rows when null), oldest change first.</summary>
    public List<T> Since(DateTime? since) => _rows.Values
        .Where(r => since is null || r.Stamp > since.Value)
        .OrderBy(r => r.Stamp)
        .Select(r => r.Item)
        .ToList();

    public List<T> All => Since(null);
}

public sealed record StandInDevice(int Id, string Name, string Status, string LicenseTier, string CertificatePem)
{
    public SyncDeviceProfile Profile => new(Id, Name, BackOffice.StoreId, BackOffice.StoreName, Status, LicenseTier);
}

public sealed class BackOffice
{
    public const int StoreId = 1;
    public const string StoreName = "Stand-in Store";

    private DateTime _clock;
    private int _nextDeviceId;
    private int _nextId;

    public BackOffice(string registrationCode, string backupDir)
    {
        RegistrationCode = registrationCode;
        BackupDir = backupDir;
        Reset();
    }

    public object Lock { get; } = new();
    public string RegistrationCode { get; }
    public string BackupDir { get; }

    /// <summary>
    /// The activated device. Over plain http no client certificate arrives, so every call is taken
    /// to come from this device.
    /// </summary>
    public StandInDevice? Device { get; set; }

    public bool DeviceIsActive => Device is { Status: "Active" };

    public Feed<SyncCategoryDto> Categories { get; private set; } = null!;
    public Feed<SyncProductDto> Products { get; private set; } = null!;
    public Feed<SyncPromotionDto> Promotions { get; private set; } = null!;
    public Feed<SyncCashierDto> Cashiers { get; private set; } = null!;
    public Feed<SyncCustomerDto> Customers { get; private set; } = null!;
    public Feed<SyncSupplierDto> Suppliers { get; private set; } = null!;
    public Feed<SyncStoreStockDeltaItem> Stock { get; private set; } = null!;
    public Feed<HotelFloorSyncDto> HotelFloors { get; private set; } = null!;
    public Feed<RoomSyncDto> Rooms { get; private set; } = null!;
    public Feed<SyncRoomRateOverrideDto> RateOverrides { get; private set; } = null!;
    public Feed<SyncStayDeltaDto> Stays { get; private set; } = null!;
    public Feed<RestaurantFloorSyncDto> RestaurantFloors { get; private set; } = null!;
    public Feed<RestaurantTableSyncDto> Tables { get; private set; } = null!;
    public HotelCatalogsSyncDto HotelCatalogs { get; private set; } = null!;
    public PropertyKind? PropertyKind { get; set; }
    public SyncBootstrapMetadataResponse Metadata { get; private set; } = null!;

    /// <summary>What the device pushed, by kind ("invoices", "shifts", "audit", ...), with the id given to each.</summary>
    public Dictionary<string, List<(int Id, object Body)>> Pushes { get; } = new();

    /// <summary>The back office clock: strictly increasing, so a change is always later than the last delta's timestamp.</summary>
    public DateTime Stamp()
    {
        var now = DateTime.UtcNow;
        _clock = now > _clock ? now : _clock.AddTicks(1);
        return _clock;
    }

    public SyncActivateResult Activate(SyncActivateRequest request)
    {
        if (!string.Equals(request.RegistrationCode?.Trim(), RegistrationCode, StringComparison.OrdinalIgnoreCase))
            return new SyncActivateResult(false, "Unknown or expired registration code.", null);
        var id = ++_nextDeviceId;
        Device = new StandInDevice(id, $"POS-{id:00}", "Active", "Lite", request.CertificatePem);
        return new SyncActivateResult(true, null, Device.Profile);
    }

    /// <summary>
    /// Keeps a push. A push with a key seen before (request id, movement id, file name) is not
    /// kept again: the id given the first time is returned with alreadyExisted = true.
    /// </summary>
    public (int Id, bool AlreadyExisted) Keep(string kind, object body, object? key = null)
    {
        if (!Pushes.TryGetValue(kind, out var list)) Pushes[kind] = list = new();
        if (key is not null && _keys.TryGetValue((kind, key), out var known)) return (known, true);
        var id = ++_nextId;
        list.Add((id, body));
        if (key is not null) _keys[(kind, key)] = id;
        return (id, false);
    }

    private readonly Dictionary<(string, object), int> _keys = new();

    public decimal AddStock(int productId, decimal quantity, DateTime stamp)
    {
        var current = Stock.Find(productId);
        var item = new SyncStoreStockDeltaItem(productId, (current?.CurrentStock ?? 0m) + quantity, current?.MinStockLevel, stamp);
        Stock.Put(item, stamp);
        return item.CurrentStock;
    }

    /// <summary>Forgets the device and every push and restores the seed.</summary>
    public void Reset()
    {
        Device = null;
        _nextDeviceId = _nextId = 0;
        Pushes.Clear();
        _keys.Clear();
        var t = Stamp();

        Categories = new(c => c.Id);
        Categories.Put(new SyncCategoryDto(1, "Drinks", null, 1, true, t), t);
        Categories.Put(new SyncCategoryDto(2, "Bakery", null, 2, true, t), t);

        Products = new(p => p.Id);
        Products.Put(new SyncProductDto(1, "Espresso", null, "101", 1.80m, "A", 1, "kom", false, true, t), t);
        Products.Put(new SyncProductDto(2, "Mineral water 0.5l", "8600000000028", "102", 1.20m, "A", 1, "kom", true, true, t), t);
        Products.Put(new SyncProductDto(3, "Croissant", "8600000000035", "201", 1.50m, "B", 2, "kom", true, true, t), t);

        Promotions = new(p => p.Id);
        Promotions.Put(new SyncPromotionDto(1, "Croissant -10%", "ProductDiscount", "Percentage", 10m,
            new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2099, 12, 31, 0, 0, 0, DateTimeKind.Utc), true, t,
            [new SyncPromotionConditionDto(1, "ProductIds", 3, null, null, null)]), t);

        Cashiers = new(c => c.Id);
        Cashiers.Put(new SyncCashierDto(1, "Ana", HashPin("1234"), "Admin", true, t), t);
        Cashiers.Put(new SyncCashierDto(2, "Marko", HashPin("2222"), "Cashier", true, t), t);

        Customers = new(c => c.Id);
        Customers.Put(new SyncCustomerDto(1, "Kafana Centar d.o.o.", "100200300", "20300400", "Business",
            "Trg 1", "Beograd", "office@centar.example", "+381 11 111 111", false, null, t), t);
        Customers.Put(new SyncCustomerDto(2, "Jelena Petrovic", null, null, "Individual",
            null, "Novi Sad", "jelena@example.com", null, false, null, t), t);

        Suppliers = new(s => s.Id);
        Suppliers.Put(new SyncSupplierDto(1, "Pekara Zora", "Zoran", "zora@example.com", null, "Pekarska 5", "Beograd", null, true, t), t);
        Suppliers.Put(new SyncSupplierDto(2, "Vode d.o.o.", null, "prodaja@vode.example", null, null, "Nis", null, true, t), t);

        Stock = new(s => s.ProductId);
        Stock.Put(new SyncStoreStockDeltaItem(2, 48m, 10m, t), t);
        Stock.Put(new SyncStoreStockDeltaItem(3, 20m, 5m, t), t);

        HotelFloors = new(f => f.Id);
        Rooms = new(r => r.Id);
        RateOverrides = new(o => o.RequestId);
        Stays = new(s => s.StayRequestId);
        RestaurantFloors = new(f => f.Id);
        Tables = new(t => t.Id);
        HotelCatalogs = new HotelCatalogsSyncDto([], [], []);
        PropertyKind = JalteTia.Domain.Enums.PropertyKind.Retail;

        Metadata = new SyncBootstrapMetadataResponse(1, "Stand-in Org",
            new SyncBrandingDto("Stand-in Shop d.o.o.", "Main street 1, Beograd", "101010101", [], "image/png"),
            new SyncCountryProfileDto("RS", "RSD", "din"),
            new SyncSmtpDto("", null, "", "", false, "", ""),
            new SyncBusinessRuleDefaultsDto(false, false, null, "Cash", "Print"));
    }

    /// <summary>The POS's PIN hash layout: base64 salt ':' base64 PBKDF2-SHA256 (100 000 rounds, 32 bytes).</summary>
    private static string HashPin(string pin)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        var hash = Rfc2898DeriveBytes.Pbkdf2(pin, salt, 100_000, HashAlgorithmName.SHA256, 32);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
    }
}
