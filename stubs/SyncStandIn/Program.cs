// Stand-in for the sync back office: a loopback HTTP service with the REST paths the POS's
// SyncApiClient calls and the SignalR hub SyncHubClient connects to ("/hubs/sync"). Not the real
// back office. It activates one device by the registration code it was started with, answers the
// device profile and status, serves deltas since a timestamp of what it holds (seeded in
// BackOffice.Reset), keeps what the device pushes and sends hub events when its data changes.
// Bodies are camelCase JSON with enums as strings, as the POS sends them.
//
// Start: dotnet run --project stubs/SyncStandIn -- --port 8443 [--code ABC-123-XYZ] [--out DIR]
//    or: ... -- --urls http://127.0.0.1:8443 --code ABC-123-XYZ
// The POS then activates with Sync URL http://127.0.0.1:8443 and that code.
//
// Admin endpoints (for trying and tests):
//   GET  /admin/state                 device, registration code, number of pushes by kind
//   GET  /admin/pushes/{kind}         what was pushed: invoices, shifts, audit, stock-movements,
//                                     stocktakes, customers, backups, stays, housekeeping, table-status
//   POST /admin/device/{status}       Active, Blocked (also sends DeviceBlocked), Retired or Revoked
//   PUT  /admin/products/{id}         {"name":..,"unitPrice":..,"isActive":..}; sends CatalogChanged
//   PUT  /admin/promotions            a whole promotion (SyncPromotionDto), added or replaced by id;
//                                     sends CatalogChanged
//   POST /admin/hub/{event}           sends any hub event, body = JSON array of its arguments
//   POST /admin/reset                 forgets the device and the pushes, restores the seed
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using JalteTia.Application.Sync;
using Microsoft.AspNetCore.SignalR;
using SyncStandIn;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration["port"] ?? "8443"}");
var bo = new BackOffice(
    builder.Configuration["code"] ?? "ABC-123-XYZ",
    Path.GetFullPath(builder.Configuration["out"] ?? Path.Combine("standin-output", "sync-backups")));
builder.Services.AddSingleton(bo);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter()));

var app = builder.Build();
var hub = app.Services.GetRequiredService<IHubContext<SyncHub>>().Clients.All;
Console.WriteLine($"Sync back office stand-in: registration code {bo.RegistrationCode}");

app.MapHub<SyncHub>("/hubs/sync");

// ── Device ────────────────────────────────────────────────────────────────
app.MapPost("/api/sync/devices/activate", (SyncActivateRequest request) =>
{
    lock (bo.Lock)
    {
        var result = bo.Activate(request);
        return result.Success ? Results.Ok(result) : Results.BadRequest(result);
    }
});

app.MapGet("/api/sync/devices/me", DeviceProfile);
app.MapGet("/api/sync/devices/status", DeviceProfile);

// ── Deltas (a device that is not active gets 403) ─────────────────────────
app.MapGet("/api/sync/products", (string? since) => Serve(now => new SyncProductsDeltaResponse(now, bo.Products.Since(Since(since)))));
app.MapGet("/api/sync/categories", (string? since) => Serve(now => new SyncCategoriesDeltaResponse(now, bo.Categories.Since(Since(since)))));
app.MapGet("/api/sync/promotions", (string? since) => Serve(now => new SyncPromotionsDeltaResponse(now, bo.Promotions.Since(Since(since)))));
app.MapGet("/api/sync/cashiers", (string? since) => Serve(now => new SyncCashiersDeltaResponse(now, bo.Cashiers.Since(Since(since)))));
app.MapGet("/api/sync/customers", (string? since) => Serve(now => new SyncCustomersDeltaResponse(now, bo.Customers.Since(Since(since)))));
app.MapGet("/api/sync/suppliers", (string? since) => Serve(now => new SyncSuppliersDeltaResponse(now, bo.Suppliers.Since(Since(since)))));
app.MapGet("/api/sync/stock", (string? since) => Serve(now => new SyncStoreStockDeltaResponse(now, bo.Stock.Since(Since(since)))));
app.MapGet("/api/sync/hotel/floors", (string? since) => Serve(now => new SyncResponseEnvelope<List<HotelFloorSyncDto>>(bo.HotelFloors.Since(Since(since)), now)));
app.MapGet("/api/sync/hotel/rooms", (string? since) => Serve(now => new SyncResponseEnvelope<List<RoomSyncDto>>(bo.Rooms.Since(Since(since)), now)));
app.MapGet("/api/sync/hotel/catalogs", () => Serve(now => new SyncResponseEnvelope<HotelCatalogsSyncDto>(bo.HotelCatalogs, now)));
app.MapGet("/api/sync/hotel/rate-overrides", (string? since) => Serve(now => new SyncRoomRateOverridesDeltaResponse(bo.RateOverrides.Since(Since(since)), [], now)));
app.MapGet("/api/sync/hotel/stays", (int storeId, string? since) =>
    Serve(now => new SyncStaysDeltaResponse(storeId == BackOffice.StoreId ? bo.Stays.Since(Since(since)) : [], now)));
app.MapGet("/api/sync/restaurant/floors", (string? since) => Serve(now => new SyncResponseEnvelope<List<RestaurantFloorSyncDto>>(bo.RestaurantFloors.Since(Since(since)), now)));
app.MapGet("/api/sync/restaurant/tables", (string? since) => Serve(now => new SyncResponseEnvelope<List<RestaurantTableSyncDto>>(bo.Tables.Since(Since(since)), now)));

// ── Store ─────────────────────────────────────────────────────────────────
app.MapGet("/api/sync/store/property-kind", () =>
{
    lock (bo.Lock)
        return !bo.DeviceIsActive ? Results.StatusCode(403)
            : bo.PropertyKind is { } kind ? Results.Ok(kind) : Results.NoContent();
});
app.MapGet("/api/sync/store/config", () => Serve(_ => new StoreConfigSnapshotDto(
    bo.PropertyKind, bo.HotelFloors.All, bo.Rooms.All, bo.HotelCatalogs, bo.RestaurantFloors.All, bo.Tables.All)));
app.MapGet("/api/sync/bootstrap/metadata", () => Serve(_ => bo.Metadata));

// ── Pushes: kept by kind; a push seen before (same request id) is answered with its first id ──
app.MapPost("/api/sync/invoices", (SyncInvoicePushDto invoice) =>
    Push(_ => new SyncInvoicePushResponse(bo.Keep("invoices", invoice, invoice.RequestId).Id)).Result);

app.MapPost("/api/sync/invoices/batch", (List<SyncInvoicePushDto> invoices) =>
    Push(_ => new SyncInvoiceBatchResponse(invoices
        .Select(i => new SyncInvoiceBatchItemResult(i.RequestId, bo.Keep("invoices", i, i.RequestId).Id, true, null))
        .ToList())).Result);

app.MapPost("/api/sync/shifts", (SyncShiftPushDto shift) =>
    Push(device => new SyncShiftPushResponse(bo.Keep("shifts", shift, $"{device}:{shift.LocalShiftId}").Id)).Result);

app.MapPost("/api/sync/audit/batch", (List<SyncAuditEntryDto> entries) =>
    Push(_ =>
    {
        foreach (var entry in entries) bo.Keep("audit", entry);
        return new SyncAuditBatchResponse(entries.Count, 0, 0);
    }).Result);

app.MapPost("/api/sync/customers", async (SyncPushCustomerRequest customer) =>
{
    var (reply, device) = Push(_ =>
    {
        var duplicate = string.IsNullOrWhiteSpace(customer.TaxId) ? null
            : bo.Customers.All.FirstOrDefault(c => c.TaxId == customer.TaxId);
        bo.Keep("customers", customer);
        if (duplicate is not null) return new SyncPushCustomerResponse(duplicate.Id, true, duplicate.Id);
        var stamp = bo.Stamp();
        var id = bo.Customers.All.Select(c => c.Id).DefaultIfEmpty().Max() + 1;
        bo.Customers.Put(new SyncCustomerDto(id, customer.Name, customer.TaxId, customer.BusinessId, customer.CustomerType ?? "Individual",
            customer.Address, customer.City, customer.Email, customer.Phone, false, null, stamp), stamp);
        return new SyncPushCustomerResponse(id, false, null);
    });
    if (device is not null) await hub.SendAsync("CustomersChanged");
    return reply;
});

app.MapPost("/api/sync/stock/movements", async (SyncStockMovementPushDto movement) =>
{
    var (reply, device) = Push(_ =>
    {
        var (id, existed) = bo.Keep("stock-movements", movement, movement.ClientMovementId);
        var stock = existed ? bo.Stock.Find(movement.ProductId)?.CurrentStock ?? 0m : bo.AddStock(movement.ProductId, movement.Quantity, bo.Stamp());
        return new SyncStockMovementPushResponse(id, stock, existed);
    });
    if (device is not null) await hub.SendAsync("StockChanged", new[] { movement.ProductId });
    return reply;
});

app.MapPost("/api/sync/stock/movements/batch", async (List<SyncStockMovementPushDto> movements) =>
{
    var (reply, device) = Push(_ =>
    {
        var duplicates = 0;
        foreach (var movement in movements)
        {
            if (bo.Keep("stock-movements", movement, movement.ClientMovementId).AlreadyExisted) duplicates++;
            else bo.AddStock(movement.ProductId, movement.Quantity, bo.Stamp());
        }
        return new SyncStockBatchResponse(movements.Count - duplicates, duplicates, 0);
    });
    if (device is not null) await hub.SendAsync("StockChanged", movements.Select(m => m.ProductId).Distinct().ToArray());
    return reply;
});

app.MapPost("/api/sync/stock/stocktakes", async (SyncStockTakeCommand stockTake) =>
{
    var (reply, device) = Push(_ =>
    {
        if (bo.Keep("stocktakes", stockTake, stockTake.SessionId).AlreadyExisted)
            return new SyncStockBatchResponse(0, stockTake.Counts.Count, 0);
        foreach (var count in stockTake.Counts)
        {
            var current = bo.Stock.Find(count.ProductId)?.CurrentStock ?? 0m;
            bo.AddStock(count.ProductId, count.CountedQuantity - current, bo.Stamp());
        }
        return new SyncStockBatchResponse(stockTake.Counts.Count, 0, 0);
    });
    if (device is not null) await hub.SendAsync("StockChanged", stockTake.Counts.Select(c => c.ProductId).ToArray());
    return reply;
});

app.MapPost("/api/sync/backups", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file is null) return Results.BadRequest("a multipart field \"file\" is required");
    var bytes = new MemoryStream();
    await file.CopyToAsync(bytes);
    return Push(_ =>
    {
        var (id, existed) = bo.Keep("backups", new { file.FileName, Notes = form["notes"].ToString(), file.Length }, file.FileName);
        if (!existed)
        {
            Directory.CreateDirectory(bo.BackupDir);
            File.WriteAllBytes(Path.Combine(bo.BackupDir, $"{id}-{Path.GetFileName(file.FileName)}"), bytes.ToArray());
        }
        return new SyncBackupUploadResponse(id, existed, file.Length);
    }).Result;
});

app.MapPost("/api/sync/hotel/housekeeping", async (HousekeepingPushDto push) =>
{
    var (reply, device) = Push(_ =>
    {
        var stamp = bo.Stamp();
        bo.Keep("housekeeping", push, push.RequestId);
        if (bo.Rooms.Find(push.RoomId) is { } room) bo.Rooms.Put(room with { HousekeepingStatus = push.Status }, stamp);
        return new PushResponseDto(true, null, push.Status.ToString(), stamp, stamp);
    });
    if (device is not null) await hub.SendAsync("RoomChanged", BackOffice.StoreId, push.RoomId, device);
    return reply;
});

app.MapPost("/api/sync/hotel/stays", async (SyncStayPushDto stay) =>
{
    var (reply, device) = Push(_ =>
    {
        var stamp = bo.Stamp();
        bo.Stays.Put(new SyncStayDeltaDto(stay.RequestId, stay.Customer, stay.RoomId, stay.ArrivalUtc, stay.ExpectedDepartureUtc,
            stay.ActualDepartureUtc, stay.AdultCount, stay.ChildCount, stay.Status, stay.NightlyRate, stay.Notes, stamp,
            new SyncStayFolioDto(stay.Folio.RequestId, stay.Folio.Status, stay.Folio.Items
                .Select(i => new SyncStayFolioItemDto(i.RequestId, i.Kind, i.Description, i.UnitPrice, i.Quantity, i.LineTotal,
                    i.PostedAtUtc, i.PostedByCashierId, i.ProductId, i.IsActive))
                .ToList())), stamp);
        return new SyncStayPushResponse(bo.Keep("stays", stay, stay.RequestId).Id);
    });
    if (device is not null) await hub.SendAsync("StaysChanged", BackOffice.StoreId, device);
    return reply;
});

app.MapPost("/api/sync/restaurant/table-status", async (TableStatusPushDto status) =>
{
    var (reply, device) = Push(_ =>
    {
        var stamp = bo.Stamp();
        bo.Keep("table-status", status, status.RequestId);
        return new PushResponseDto(true, null, status.Status.ToString(), stamp, stamp);
    });
    if (device is not null) await hub.SendAsync("TableChanged", BackOffice.StoreId, status.TableId, device);
    return reply;
});

// ── Admin ─────────────────────────────────────────────────────────────────
app.MapGet("/admin/state", () =>
{
    lock (bo.Lock)
        return Results.Ok(new
        {
            bo.RegistrationCode,
            bo.Device,
            Pushes = bo.Pushes.ToDictionary(p => p.Key, p => p.Value.Count),
        });
});

app.MapGet("/admin/pushes/{kind}", (string kind) =>
{
    lock (bo.Lock)
        return Results.Ok(bo.Pushes.TryGetValue(kind, out var list)
            ? list.Select(p => new { p.Id, p.Body }).ToList<object>()
            : []);
});

app.MapPost("/admin/device/{status}", async (string status) =>
{
    string[] known = ["Active", "Blocked", "Retired", "Revoked"];
    status = known.FirstOrDefault(k => k.Equals(status, StringComparison.OrdinalIgnoreCase)) ?? "";
    lock (bo.Lock)
    {
        if (status == "" || bo.Device is null) return Results.BadRequest("no device, or not one of " + string.Join(", ", known));
        bo.Device = bo.Device with { Status = status };
    }
    if (status == "Blocked") await hub.SendAsync("DeviceBlocked");
    return Results.Ok(bo.Device.Profile);
});

app.MapPut("/admin/products/{id:int}", async (int id, ProductChange change) =>
{
    SyncProductDto? product;
    lock (bo.Lock)
    {
        product = bo.Products.Find(id);
        if (product is null) return Results.NotFound();
        var stamp = bo.Stamp();
        product = product with
        {
            Name = change.Name ?? product.Name,
            UnitPrice = change.UnitPrice ?? product.UnitPrice,
            IsActive = change.IsActive ?? product.IsActive,
            UpdatedAt = stamp,
        };
        bo.Products.Put(product, stamp);
    }
    await hub.SendAsync("CatalogChanged", new[] { "products" });
    return Results.Ok(product);
});

app.MapPut("/admin/promotions", async (SyncPromotionDto promotion) =>
{
    lock (bo.Lock)
    {
        var stamp = bo.Stamp();
        bo.Promotions.Put(promotion = promotion with { UpdatedAt = stamp }, stamp);
    }
    await hub.SendAsync("CatalogChanged", new[] { "promotions" });
    return Results.Ok(promotion);
});

app.MapPost("/admin/hub/{name}", async (string name, HttpRequest request) =>
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    var args = string.IsNullOrWhiteSpace(body) ? [] : JsonSerializer.Deserialize<JsonElement[]>(body) ?? [];
    await hub.SendCoreAsync(name, args.Cast<object?>().ToArray());
    return Results.Ok();
});

app.MapPost("/admin/reset", () =>
{
    lock (bo.Lock) bo.Reset();
    return Results.Ok();
});

app.Run();

IResult DeviceProfile()
{
    lock (bo.Lock)
        return bo.Device switch
        {
            null => Results.StatusCode(401),
            { Status: "Revoked" } => Results.StatusCode(410),
            var device => Results.Ok(device.Profile),
        };
}

// A delta: the reply is built under the lock with the back office time of this answer.
IResult Serve(Func<DateTime, object> reply)
{
    lock (bo.Lock)
        return bo.DeviceIsActive ? Results.Ok(reply(bo.Stamp())) : Results.StatusCode(403);
}

// A push from the device: kept under the lock (the builder gets the device id); a device that is
// not active gets 403 and no device id back, so no hub event follows.
(IResult Result, int? Device) Push(Func<int, object> keep)
{
    lock (bo.Lock)
        return bo.DeviceIsActive ? (Results.Ok(keep(bo.Device!.Id)), bo.Device.Id) : (Results.StatusCode(403), null);
}

static DateTime? Since(string? since) => string.IsNullOrWhiteSpace(since)
    ? null
    : DateTime.Parse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

record ProductChange(string? Name, decimal? UnitPrice, bool? IsActive);
