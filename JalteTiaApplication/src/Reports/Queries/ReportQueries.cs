using MediatR;

namespace JalteTia.Application.Reports.Queries;

/// <summary>
/// Report queries over the dates DateFrom to DateTo (DateTo's whole day included).
/// </summary>
public record GetDailySummaryQuery(DateTime DateFrom, DateTime DateTo) : IRequest<List<DailySummaryDto>>;

public record GetDashboardOverviewQuery(DateTime DateFrom, DateTime DateTo) : IRequest<DashboardDto>;

public record GetInvoicesByTypeQuery(DateTime DateFrom, DateTime DateTo) : IRequest<List<InvoiceTypeBreakdownDto>>;

public record GetRevenueByPaymentTypeQuery(DateTime DateFrom, DateTime DateTo) : IRequest<List<PaymentTypeRevenueDto>>;

public record GetSalesByCategoryQuery(DateTime DateFrom, DateTime DateTo) : IRequest<List<CategorySalesDto>>;

public record GetSalesByProductQuery(DateTime DateFrom, DateTime DateTo) : IRequest<List<ProductSalesDto>>;
