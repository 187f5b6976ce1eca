/*
 * Positional dashboard record combining revenue, payment and refund totals with top-seller and
 * per-payment-type revenue lists.
 */
namespace JalteTia.Application.Reports.Queries;

public record DashboardDto(
    decimal TotalRevenue,
    int InvoiceCount,
    decimal CashTotal,
    decimal CardTotal,
    decimal RefundTotal,
    int RefundCount,
    List<TopSellerDto> TopSellers,
    List<PaymentTypeRevenueDto> RevenueByPaymentType
);
