/*
 * Immutable record bundling a report's kind, date range, company name, revenue and refund totals
 * with their counts, and the lists of query DTOs for payment types, top sellers, products,
 * categories and days.
 */
using JalteTia.Application.Reports.Queries;

namespace JalteTia.Application.Common.Models.Receipts;

public record ReportPdfData(
    ReportKind Kind,
    DateTime DateFrom,
    DateTime DateTo,
    string CompanyName,
    decimal TotalRevenue,
    int InvoiceCount,
    decimal RefundTotal,
    int RefundCount,
    List<PaymentTypeRevenueDto> RevenueByPaymentType,
    List<TopSellerDto> TopSellers,
    List<ProductSalesDto> SalesByProduct,
    List<CategorySalesDto> SalesByCategory,
    List<DailySummaryDto> DailySummary);
