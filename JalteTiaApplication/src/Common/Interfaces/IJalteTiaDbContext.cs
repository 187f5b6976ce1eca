/*
 * Exposes the Entity Framework Core entity sets that application code queries and edits, covering
 * sales, restaurant, stock, purchasing, audit and hotel data. Handlers depend on this interface
 * instead of on a concrete context.
 */
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Common.Interfaces;

/// <summary>
/// Database context abstraction for application layer use.
/// </summary>
public interface IJalteTiaDbContext
{
    /// <summary>
    /// Staff, settings and country tax profiles.
    /// </summary>
    DbSet<Cashier> Cashiers { get; }
    DbSet<Setting> Settings { get; }
    DbSet<CountryProfile> CountryProfiles { get; }
    DbSet<FiscalInvoice> FiscalInvoices { get; }
    /// <summary>
    /// Catalog, sales with their items and payments, and shift cash tracking.
    /// </summary>
    DbSet<Category> Categories { get; }
    DbSet<Product> Products { get; }
    DbSet<Sale> Sales { get; }
    DbSet<SaleItem> SaleItems { get; }
    DbSet<SalePayment> SalePayments { get; }
    DbSet<Shift> Shifts { get; }
    DbSet<ShiftCashMovement> ShiftCashMovements { get; }
    DbSet<Customer> Customers { get; }
    DbSet<Promotion> Promotions { get; }
    DbSet<PromotionCondition> PromotionConditions { get; }
    DbSet<SaleDiscount> SaleDiscounts { get; }
    /// <summary>
    /// Restaurant floors, tables and orders.
    /// </summary>
    DbSet<Floor> Floors { get; }
    DbSet<Table> Tables { get; }
    DbSet<Order> Orders { get; }
    DbSet<OrderItem> OrderItems { get; }
    /// <summary>
    /// Stock movements, snapshots and purchasing from suppliers.
    /// </summary>
    DbSet<StockMovement> StockMovements { get; }
    DbSet<StoreStockSnapshot> StoreStockSnapshots { get; }
    DbSet<Supplier> Suppliers { get; }
    DbSet<PurchaseOrder> PurchaseOrders { get; }
    DbSet<PurchaseOrderLine> PurchaseOrderLines { get; }
    /// <summary>
    /// Audit trail and sync queue.
    /// </summary>
    DbSet<AuditLogEntry> AuditLogEntries { get; }
    DbSet<SyncQueueEntry> SyncQueueEntries { get; }
    /// <summary>
    /// Hotel layout, room setup, stays, folios and rate overrides.
    /// </summary>
    DbSet<HotelFloor> HotelFloors { get; }
    DbSet<Room> Rooms { get; }
    DbSet<RoomType> RoomTypes { get; }
    DbSet<BedType> BedTypes { get; }
    DbSet<Amenity> Amenities { get; }
    DbSet<RoomBedSlot> RoomBedSlots { get; }
    DbSet<RoomAmenity> RoomAmenities { get; }
    DbSet<Stay> Stays { get; }
    DbSet<Folio> Folios { get; }
    DbSet<FolioItem> FolioItems { get; }
    DbSet<RoomRateOverride> RoomRateOverrides { get; }

    /// <summary>
    /// As with an EF Core DbContext, changes staged on these sets are persisted only through this
    /// call.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
