/*
 * Produces a PDF report for a date range. The handler sends the dashboard query for every kind,
 * sends only the section queries the report kind needs, reads the business name setting, packs
 * everything into one report data record and returns the bytes from the PDF generator. Each query
 * is awaited in turn.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models.Receipts;
using JalteTia.Application.Reports.Queries;
using MediatR;

namespace JalteTia.Application.Reports.Commands;

public class ExportReportPdfHandler(
    IMediator mediator,
    IPdfGenerator pdfGenerator,
    ISettingsService settingsService) : IRequestHandler<ExportReportPdfCommand, byte[]>
{
    public async Task<byte[]> Handle(ExportReportPdfCommand command, CancellationToken cancellationToken)
    {
        // Dashboard totals are queried for every kind, so even a Product report carries the
        // revenue, refund and payment-type figures.
        var dashboard = await mediator.Send(
            new GetDashboardOverviewQuery(command.DateFrom, command.DateTo), cancellationToken);

        // An Overview report includes product, category and daily sections. Any kind that does not
        // use a section gets an empty list, so the PDF data never receives null there.
        var sales = command.Kind is ReportKind.Overview or ReportKind.Product
            ? await mediator.Send(
                new GetSalesByProductQuery(command.DateFrom, command.DateTo), cancellationToken)
            : new List<ProductSalesDto>();

        var categories = command.Kind is ReportKind.Overview or ReportKind.Category
            ? await mediator.Send(
                new GetSalesByCategoryQuery(command.DateFrom, command.DateTo), cancellationToken)
            : new List<CategorySalesDto>();

        var daily = command.Kind is ReportKind.Overview or ReportKind.DailySummary
            ? await mediator.Send(
                new GetDailySummaryQuery(command.DateFrom, command.DateTo), cancellationToken)
            : new List<DailySummaryDto>();

        // If the setting is missing, the name falls back to an empty string rather than null.
        var businessName = await settingsService.GetAsync("BusinessName") ?? string.Empty;

        var data = new ReportPdfData(
            command.Kind,
            command.DateFrom,
            command.DateTo,
            businessName,
            dashboard.TotalRevenue,
            dashboard.InvoiceCount,
            dashboard.RefundTotal,
            dashboard.RefundCount,
            dashboard.RevenueByPaymentType,
            dashboard.TopSellers,
            sales,
            categories,
            daily);

        // The generator's bytes are returned unchanged as the command's result.
        return await pdfGenerator.GenerateReportPdfAsync(data);
    }
}
