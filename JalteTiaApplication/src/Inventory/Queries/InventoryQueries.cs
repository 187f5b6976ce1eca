/*
 * Declares the MediatR read requests for inventory and the record shapes they return: stock
 * levels, low-stock products, purchase orders and suppliers. Each query record fixes its result
 * type through IRequest, so a sender gets back these DTOs directly.
 */
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.Extensions.Logging;

namespace JalteTia.Application.Inventory.Queries;

public record StockOverviewDto(int Id, string Name, string Unit, decimal CurrentStock, decimal? MinStockLevel, StockStatus Status);
public record LowStockProductDto(int Id, string Name, decimal CurrentStock, decimal? MinStockLevel);
/// <summary>
/// The list shape carries only a line count, while the detail shape below carries the full
/// POLineDto list.
/// </summary>
public record PurchaseOrderDto(int Id, int SupplierId, string SupplierName, POStatus Status, DateTime CreatedAt, DateTime? ReceivedAt, string? Notes, int LineCount);
public record PurchaseOrderDetailDto(int Id, int SupplierId, string SupplierName, POStatus Status, DateTime CreatedAt, DateTime? ReceivedAt, string? Notes, List<POLineDto> Lines);
public record POLineDto(int Id, int ProductId, string ProductName, decimal OrderedQty, decimal ReceivedQty, decimal UnitCost);

public record GetStockOverviewQuery : IRequest<List<StockOverviewDto>>;
public record GetLowStockProductsQuery : IRequest<List<LowStockProductDto>>;
/// <summary>
/// Omitting the argument leaves StatusFilter null.
/// </summary>
public record GetPurchaseOrdersQuery(POStatus? StatusFilter = null) : IRequest<List<PurchaseOrderDto>>;
public record GetPurchaseOrderDetailQuery(int PurchaseOrderId) : IRequest<PurchaseOrderDetailDto>;
/// <summary>
/// Omitting the argument builds the query with IncludeInactive set to false.
/// </summary>
public record GetSuppliersQuery(bool IncludeInactive = false) : IRequest<List<SupplierDto>>;
public record SupplierDto(int Id, string Name, string? Code, string? Email, string? Phone, string? ContactPerson, string? PaymentTerms, string? Currency, bool IsActive);
