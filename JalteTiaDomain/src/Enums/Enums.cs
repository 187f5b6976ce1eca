namespace JalteTia.Domain.Enums;

// Values are stored as integers. Where the code names one state in several ways (other languages
// or fiscal regimes), the extra names are aliases of the canonical member, so every handler reads
// and writes the same stored value.

public enum CashierRole
{
    Cashier = 0,
    Manager = 1,
    Admin = 2,
    Basico = Cashier,
}

public enum CashMovementType
{
    In = 0,
    Out = 1,
}

public enum CustomerType
{
    Individual = 0,
    Business = 1,
    Consumer = Individual,
    Retail = Individual,
    Walkin = Individual,
}

public enum DiscountType
{
    Percentage = 0,
    FixedAmount = 1,
}

public enum DocumentType
{
    Other = 0,
    DNI = 1,
    Passport = 2,
    Ci = DNI,
}

public enum FolioItemKind
{
    RoomCharge = 0,
    RoomService = 1,
    ManagerAdjustment = 2,
    Charge = 3,
    Stay = RoomCharge,
}

public enum FolioStatus
{
    Open = 0,
    Settled = 1,
}

public enum HousekeepingStatus
{
    Clean = 0,
    Dirty = 1,
    OutOfOrder = 2,
    Available = Clean,
    Blocked = OutOfOrder,
}

public enum InvoiceStatus
{
    Draft = 0,
    Issued = 1,
    Cancelled = 2,
    Refunded = 3,
    Error = 4,
    Signed = Issued,
    Fiscalized = Issued,
    Submitted = Issued,
    Valid = Issued,
    Synced = Issued,
    Created = Issued,
    Pending = Issued,
    Active = Issued,
    Authorized = Issued,
    Aprobada = Issued,
    Void = Cancelled,
}

public enum InvoiceType
{
    Normal = 0,
    Proforma = 1,
    Copy = 2,
    Training = 3,
    Advance = 4,
    CreditNote = 5,
    DebitNote = 6,
    FinalInvoice = 7,
    AdvanceRefund = 8,
    DispatchGuide = 9,
    NonFiscalDocument = 10,
    FI = 11,
    FNCF = 12,
    FC = 13,
    FG = 14,
    FR = 15,
    TD = 16,
    TDF = 17,
    B2B = 18,
    Positive = 19,

    ProForma = Proforma,
    CopyOfNormal = Copy,
    Invoice = Normal,
    Sale = Normal,
    NormalBill = Normal,
    FiscalSale = Normal,
    Factura = Normal,
    NormalReturn = CreditNote,
    Credit = CreditNote,
    NotaCredito = CreditNote,
    StornoCreditNote = CreditNote,
    Cancellation = CreditNote,
    Debit = DebitNote,
    NotaDebito = DebitNote,
    AdvanceInvoice = Advance,
    AdvanceCollection = Advance,
    SalesAdvance = Advance,
    DownPayment = Advance,
    OperationalAdvanceCollection = Advance,
    FinalBill = FinalInvoice,
    FinalReturn = AdvanceRefund,
    NCAdvance = AdvanceRefund,
    DocumentoNoFiscal = NonFiscalDocument,
}

public enum LicenseTier
{
    Lite = 0,
    Standard = 1,
    Pro = 2,
    Enterprise = 3,
}

public enum MapShape
{
    Rectangle = 0,
    Circle = 1,
}

public enum MovementType
{
    Sale = 0,
    Refund = 1,
    Adjustment = 2,
    StockTake = 3,
    Receipt = 4,
    Waste = 5,
    POReceived = Receipt,
    WasteOrVoid = Waste,
}

public enum OrderStatus
{
    Open = 0,
    Closed = 1,
    Paid = 2,
    Cancelled = 3,
    Merged = 4,
    Abierta = Open,
}

public enum POStatus
{
    Draft = 0,
    Sent = 1,
    PartiallyReceived = 2,
    Received = 3,
}

public enum PaymentType
{
    Cash = 0,
    Card = 1,
    Prepaid = 2,
    Transfer = 3,
    Cheques = 4,
    BankCheque = 5,
}

public enum PromotionConditionType
{
    ProductIds = 0,
    CategoryIds = 1,
    ExcludedProductIds = 2,
    ExcludedCategoryIds = 3,
}

public enum PromotionTargetType
{
    Product = 0,
    Category = 1,
    CartTotal = 2,
}

public enum PromotionType
{
    ProductDiscount = 0,
    CategoryDiscount = 1,
    GlobalDiscount = 2,
    NxM = 3,
    ItemExclusion = 4,
}

public enum PropertyKind
{
    Retail = 0,
    Restaurant = 1,
    Hotel = 2,
}

public enum ReceiptOutputType
{
    Thermal = 0,
    InvoicePdf = 1,
    SlipPdf = 2,
    Email = 3,
    ThermalPrint = Thermal,
    ThermalOnly = Thermal,
    EmailPdf = Email,
}

public enum SaleStatus
{
    Draft = 0,
    Pending = 1,
    OpenTab = 2,
    Completed = 4,
    Cancelled = 5,
    Refund = 6,
    Fiscalized = Completed,
    Completada = Completed,
}

public enum ShiftStatus
{
    Open = 0,
    Closed = 1,
}

public enum StayStatus
{
    Open = 0,
    CheckedOut = 1,
    CheckedIn = Open,
    InHouse = Open,
    Active = Open,
}

public enum TableShape
{
    Rectangle = 0,
    Circle = 1,
}

public enum TableStatus
{
    Free = 0,
    Occupied = 1,
    Available = Free,
    Libre = Free,
    Ocupada = Occupied,
}

public enum TransactionType
{
    Sale = 0,
    Refund = 1,
    AdvanceCollection = 2,
    ContingencySale = 6,
    Normal = Sale,
    Venta = Sale,
    Return = Refund,
    Cancellation = Refund,
    VentaContingencia = ContingencySale,
}
