using JalteTia.Domain.Enums;

namespace JalteTia.Domain.Entities;

public class Cashier
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public CashierRole Role { get; set; }
    public string PinHash { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class Setting
{
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
}

public class CountryProfile
{
    public int Id { get; set; }
    public string CountryCode { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = string.Empty;
    public string CurrencySymbol { get; set; } = string.Empty;
    public int CurrencyDecimalPlaces { get; set; } = 2;
    public string UiLocale { get; set; } = string.Empty;
    public string ReceiptLocale { get; set; } = string.Empty;
    public string DateFormat { get; set; } = string.Empty;
    public string TaxIdLabel { get; set; } = string.Empty;
    public string BusinessIdLabel { get; set; } = string.Empty;
    public string BuyerIdFormat { get; set; } = string.Empty;
    public string CashDenominations { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}

public class Category
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int? ParentId { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}

public class Product
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Barcode { get; set; }
    public string? Plu { get; set; }
    public string? Sku { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal CostPrice { get; set; }
    public string TaxLabel { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public int? CategoryId { get; set; }
    public bool StockTracked { get; set; }
    public decimal CurrentStock { get; set; }
    public decimal? MinStockLevel { get; set; }
    public string? PreparationStation { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class Customer
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public CustomerType CustomerType { get; set; }
    public string? TaxId { get; set; }
    public string? BusinessId { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Notes { get; set; }
    public DocumentType? DocumentType { get; set; }
    public string? DocumentNumber { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string? Nationality { get; set; }
    public int? MergedIntoId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? SyncedAt { get; set; }
}

public class Sale
{
    public int Id { get; set; }
    public SaleStatus Status { get; set; }
    public int CashierId { get; set; }
    public int? CustomerId { get; set; }
    public int? ShiftId { get; set; }
    public int? OrderId { get; set; }
    public decimal Subtotal { get; set; }
    public decimal DiscountTotal { get; set; }
    public decimal Total { get; set; }
    public DiscountType? CartDiscountType { get; set; }
    public decimal? CartDiscountValue { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? FiscalizedAt { get; set; }
    public List<SaleItem> Items { get; set; } = new List<SaleItem>();
    public List<SalePayment> Payments { get; set; } = new List<SalePayment>();
    public List<SaleDiscount> Discounts { get; set; } = new List<SaleDiscount>();
}

public class SaleItem
{
    public int Id { get; set; }
    public int SaleId { get; set; }
    public int? ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? Barcode { get; set; }
    public string TaxLabel { get; set; } = string.Empty;
    public decimal UnitPrice { get; set; }
    public decimal Quantity { get; set; }
    public DiscountType? DiscountType { get; set; }
    public decimal? DiscountValue { get; set; }
    public decimal LineNet { get; set; }
    public decimal LineTotal { get; set; }
    public bool StockTracked { get; set; }
    public int SortOrder { get; set; }
}

public class SalePayment
{
    public int Id { get; set; }
    public int SaleId { get; set; }
    public PaymentType PaymentType { get; set; }
    public decimal Amount { get; set; }
    public string? Reference { get; set; }
}

public class SaleDiscount
{
    public int Id { get; set; }
    public int SaleId { get; set; }
    public int? PromotionId { get; set; }
    public DiscountType DiscountType { get; set; }
    public decimal Value { get; set; }
    public string AppliedTo { get; set; } = string.Empty;
    public string? Reason { get; set; }
}

public class Shift
{
    public int Id { get; set; }
    public int CashierId { get; set; }
    public ShiftStatus Status { get; set; }
    public decimal OpeningFloat { get; set; }
    public DateTime OpenedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    public decimal? ExpectedCash { get; set; }
    public decimal? CountedCash { get; set; }
    public decimal? Discrepancy { get; set; }
    public decimal TotalSales { get; set; }
    public decimal TotalRefunds { get; set; }
    public int InvoiceCount { get; set; }
}

public class ShiftCashMovement
{
    public int Id { get; set; }
    public int ShiftId { get; set; }
    public CashMovementType Type { get; set; }
    public decimal Amount { get; set; }
    public string Reason { get; set; } = string.Empty;
    public int ApprovedById { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class Promotion
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public PromotionType Type { get; set; }
    public DiscountType DiscountType { get; set; }
    public decimal Value { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
    public bool IsActive { get; set; } = true;
    public ICollection<PromotionCondition> Conditions { get; set; } = new List<PromotionCondition>();
}

public class PromotionCondition
{
    public int Id { get; set; }
    public int PromotionId { get; set; }
    public PromotionConditionType ConditionType { get; set; }
    public PromotionTargetType TargetType { get; set; }
    public int? TargetId { get; set; }
    public int? MinQuantity { get; set; }
    public int? FreeQuantity { get; set; }
    public decimal? MinCartTotal { get; set; }
}

public class Floor
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int SortOrder { get; set; }
}

public class Table
{
    public int Id { get; set; }
    public int FloorId { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Seats { get; set; }
    public TableShape Shape { get; set; }
    public TableStatus Status { get; set; }
    public double PositionX { get; set; }
    public double PositionY { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public bool IsActive { get; set; } = true;
    public int? MergedWithTableId { get; set; }
    public DateTime? LastStatusUpdatedAt { get; set; }
    public int? LastStatusUpdatedBy { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class Order
{
    public int Id { get; set; }
    public int TableId { get; set; }
    public OrderStatus Status { get; set; }
    public int CashierId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    public ICollection<OrderItem> Items { get; set; } = new List<OrderItem>();
}

public class OrderItem
{
    public int Id { get; set; }
    public int OrderId { get; set; }
    public int ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string TaxLabel { get; set; } = string.Empty;
    public decimal UnitPrice { get; set; }
    public int Quantity { get; set; }
    public int AddedById { get; set; }
    public DateTime AddedAt { get; set; }
    public bool PrintedToKitchen { get; set; }
    public int? SplitBillGroup { get; set; }
    public string? PreparationStation { get; set; }
}

public class StockMovement
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public decimal Quantity { get; set; }
    public MovementType MovementType { get; set; }
    public string Reason { get; set; } = string.Empty;
    public int CashierId { get; set; }
    public int? ReferenceId { get; set; }
    public Guid? ClientMovementId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? SyncedAt { get; set; }
}

public class StoreStockSnapshot
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public decimal CurrentStock { get; set; }
    public decimal? MinStockLevel { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class Supplier
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string? ContactPerson { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? PaymentTerms { get; set; }
    public string? Currency { get; set; }
    public bool IsActive { get; set; } = true;
}

public class PurchaseOrder
{
    public int Id { get; set; }
    public int SupplierId { get; set; }
    public POStatus Status { get; set; }
    public int CreatedById { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? Notes { get; set; }
    public DateTime? ReceivedAt { get; set; }
    public ICollection<PurchaseOrderLine> Lines { get; set; } = new List<PurchaseOrderLine>();
}

public class PurchaseOrderLine
{
    public int Id { get; set; }
    public int PurchaseOrderId { get; set; }
    public int ProductId { get; set; }
    public decimal QuantityOrdered { get; set; }
    public decimal QuantityReceived { get; set; }
    public decimal UnitCost { get; set; }
}

public class AuditLogEntry
{
    public int Id { get; set; }
    public DateTime Timestamp { get; set; }
    public int? CashierId { get; set; }
    public string EventType { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string? OldValue { get; set; }
    public string? NewValue { get; set; }
    public string? Details { get; set; }
    public DateTime? SyncedAt { get; set; }
}

public class SyncQueueEntry
{
    public int Id { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string Payload { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public int Attempts { get; set; }
    public DateTime? LastAttemptAt { get; set; }
    public string? LastError { get; set; }
}
