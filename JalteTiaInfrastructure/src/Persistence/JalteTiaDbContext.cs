using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Infrastructure.Persistence;

/// <summary>
/// The SQLite database of the terminal. Tables are named after the sets; the schema comes from
/// the migrations in JalteTia.Infrastructure.Migrations.
/// </summary>
public class JalteTiaDbContext : DbContext, IJalteTiaDbContext
{
    public JalteTiaDbContext(DbContextOptions<JalteTiaDbContext> options) : base(options)
    {
    }

    public DbSet<Cashier> Cashiers => Set<Cashier>();
    public DbSet<Setting> Settings => Set<Setting>();
    public DbSet<CountryProfile> CountryProfiles => Set<CountryProfile>();
    public DbSet<FiscalInvoice> FiscalInvoices => Set<FiscalInvoice>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Sale> Sales => Set<Sale>();
    public DbSet<SaleItem> SaleItems => Set<SaleItem>();
    public DbSet<SalePayment> SalePayments => Set<SalePayment>();
    public DbSet<Shift> Shifts => Set<Shift>();
    public DbSet<ShiftCashMovement> ShiftCashMovements => Set<ShiftCashMovement>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Promotion> Promotions => Set<Promotion>();
    public DbSet<PromotionCondition> PromotionConditions => Set<PromotionCondition>();
    public DbSet<SaleDiscount> SaleDiscounts => Set<SaleDiscount>();
    public DbSet<Floor> Floors => Set<Floor>();
    public DbSet<Table> Tables => Set<Table>();
    public DbSet<Order> Orders => Set<Order>();
    public DbSet<OrderItem> OrderItems => Set<OrderItem>();
    public DbSet<StockMovement> StockMovements => Set<StockMovement>();
    public DbSet<StoreStockSnapshot> StoreStockSnapshots => Set<StoreStockSnapshot>();
    public DbSet<Supplier> Suppliers => Set<Supplier>();
    public DbSet<PurchaseOrder> PurchaseOrders => Set<PurchaseOrder>();
    public DbSet<PurchaseOrderLine> PurchaseOrderLines => Set<PurchaseOrderLine>();
    public DbSet<AuditLogEntry> AuditLogEntries => Set<AuditLogEntry>();
    public DbSet<SyncQueueEntry> SyncQueueEntries => Set<SyncQueueEntry>();

    public DbSet<HotelFloor> HotelFloors => Set<HotelFloor>();
    public DbSet<Room> Rooms => Set<Room>();
    public DbSet<RoomType> RoomTypes => Set<RoomType>();
    public DbSet<BedType> BedTypes => Set<BedType>();
    public DbSet<Amenity> Amenities => Set<Amenity>();
    public DbSet<RoomBedSlot> RoomBedSlots => Set<RoomBedSlot>();
    public DbSet<RoomAmenity> RoomAmenities => Set<RoomAmenity>();
    public DbSet<Stay> Stays => Set<Stay>();
    public DbSet<Folio> Folios => Set<Folio>();
    public DbSet<FolioItem> FolioItems => Set<FolioItem>();
    public DbSet<RoomRateOverride> RoomRateOverrides => Set<RoomRateOverride>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // Tables take the names of the sets above.
        modelBuilder.Entity<Setting>().HasKey(s => s.Key);
        modelBuilder.Entity<Sale>(b =>
        {
            b.HasMany(s => s.Items).WithOne().HasForeignKey(i => i.SaleId);
            b.HasMany(s => s.Payments).WithOne().HasForeignKey(p => p.SaleId);
            b.HasMany(s => s.Discounts).WithOne().HasForeignKey(d => d.SaleId);
        });
        modelBuilder.Entity<Promotion>(b =>
        {
            b.HasMany(p => p.Conditions).WithOne().HasForeignKey(c => c.PromotionId);
        });
        modelBuilder.Entity<Order>(b =>
        {
            b.HasMany(o => o.Items).WithOne().HasForeignKey(i => i.OrderId);
        });
        modelBuilder.Entity<PurchaseOrder>(b =>
        {
            b.HasMany(p => p.Lines).WithOne().HasForeignKey(l => l.PurchaseOrderId);
        });

        // Hotel layout and catalogue (migration AddHotelFoundation).
        modelBuilder.Entity<Room>(b =>
        {
            b.HasOne(r => r.Floor).WithMany(f => f.Rooms).HasForeignKey(r => r.FloorId);
            b.HasOne(r => r.RoomType).WithMany().HasForeignKey(r => r.RoomTypeId);
        });
        modelBuilder.Entity<RoomBedSlot>(b =>
        {
            b.HasKey(s => new { s.RoomId, s.BedTypeId });
            b.HasOne(s => s.Room).WithMany(r => r.BedSlots).HasForeignKey(s => s.RoomId);
            b.HasOne(s => s.BedType).WithMany().HasForeignKey(s => s.BedTypeId);
        });
        modelBuilder.Entity<RoomAmenity>(b =>
        {
            b.HasKey(a => new { a.RoomId, a.AmenityId });
            b.HasOne(a => a.Room).WithMany(r => r.Amenities).HasForeignKey(a => a.RoomId);
            b.HasOne(a => a.Amenity).WithMany().HasForeignKey(a => a.AmenityId);
        });

        // Hotel operations (migration AddHotelOperations). A stay keeps its room and guest: rooms
        // and customers with stays cannot be deleted under them.
        modelBuilder.Entity<Stay>(b =>
        {
            b.HasOne(s => s.Room).WithMany().HasForeignKey(s => s.RoomId).OnDelete(DeleteBehavior.Restrict);
            b.HasOne(s => s.Customer).WithMany().HasForeignKey(s => s.CustomerId).OnDelete(DeleteBehavior.Restrict);
            b.HasOne(s => s.Folio).WithOne(f => f.Stay).HasForeignKey<Folio>(f => f.StayId);
        });
        modelBuilder.Entity<Folio>(b =>
        {
            b.HasMany(f => f.Items).WithOne(i => i.Folio).HasForeignKey(i => i.FolioId);
        });
    }
}
