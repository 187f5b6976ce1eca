using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentValidation;
using JalteTia.Application.Common.Models.Receipts;
using JalteTia.Application.Reports.Commands;
using JalteTia.Application.Reports.Queries;
using JalteTia.Services;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Sales reports for a period (presets Today / This Week / This Month, or Custom dates): summary
/// cards, top sellers, revenue per payment type, tabs per product / category / day / invoice type,
/// and the report as a PDF.
/// </summary>
public partial class ReportsPageViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;

    public ObservableCollection<TopSellerDto> TopSellers { get; } = new();
    public ObservableCollection<PaymentTypeRevenueDto> RevenueByPaymentType { get; } = new();
    public ObservableCollection<ProductSalesDto> ProductsSales { get; } = new();
    public ObservableCollection<CategorySalesDto> CategoriesSales { get; } = new();
    public ObservableCollection<DailySummaryDto> DailySummary { get; } = new();
    public ObservableCollection<InvoiceTypeBreakdownDto> InvoiceTypeBreakdown { get; } = new();

    [ObservableProperty] private DateTimeOffset? _fromDate;
    [ObservableProperty] private DateTimeOffset? _toDate;
    [ObservableProperty] private bool _isCustomRange;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _exportSuccessMessage;
    [ObservableProperty] private string? _exportErrorMessage;

    [ObservableProperty] private decimal _totalRevenue;
    [ObservableProperty] private int _totalInvoices;
    [ObservableProperty] private decimal _cashSales;
    [ObservableProperty] private decimal _cashPercentage;
    [ObservableProperty] private decimal _cardSales;
    [ObservableProperty] private decimal _cardPercentage;
    [ObservableProperty] private decimal _totalRefunds;
    [ObservableProperty] private int _refundCount;
    /// <summary>The scale of the payment-type bars: the largest payment-type total.</summary>
    [ObservableProperty] private double _maxPaymentRevenue = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProductsTab), nameof(IsCategoriesTab), nameof(IsDailyTab), nameof(IsInvoiceTypesTab))]
    private string _activeTab = "Products";

    public bool IsProductsTab => ActiveTab == "Products";
    public bool IsCategoriesTab => ActiveTab == "Categories";
    public bool IsDailyTab => ActiveTab == "Daily";
    public bool IsInvoiceTypesTab => ActiveTab == "InvoiceTypes";

    /// <summary>The last exported report (also when the save dialog was cancelled or absent).</summary>
    public byte[]? LastExportPdf { get; private set; }

    public ReportsPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        // Reports cover every cashier; the id is taken like the other pages'.
        _serviceProvider = serviceProvider;
        FromDate = ToDate = DateTime.Today;
        Initialization = LoadReportsAsync();
    }

    /// <summary>The first load, started by the constructor (the shell only constructs pages).</summary>
    public Task Initialization { get; }

    private DateTime DateFrom => (FromDate ?? DateTime.Today).Date;
    private DateTime DateTo => (ToDate ?? DateTime.Today).Date;

    [RelayCommand]
    private async Task SelectPreset(string preset)
    {
        var today = DateTime.Today;
        IsCustomRange = preset == "Custom";
        if (IsCustomRange) return;
        FromDate = preset switch
        {
            "This Week" => today.AddDays(-(((int)today.DayOfWeek + 6) % 7)),
            "This Month" => new DateTime(today.Year, today.Month, 1),
            _ => today,
        };
        ToDate = today;
        await LoadReportsAsync();
    }

    [RelayCommand]
    private void SelectTab(string tab) => ActiveTab = tab;

    [RelayCommand]
    public async Task LoadReportsAsync()
    {
        IsLoading = true;
        ExportErrorMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var (from, to) = (DateFrom, DateTo);

            var dashboard = await mediator.Send(new GetDashboardOverviewQuery(from, to));
            TotalRevenue = dashboard.TotalRevenue;
            TotalInvoices = dashboard.InvoiceCount;
            CashSales = dashboard.CashTotal;
            CardSales = dashboard.CardTotal;
            TotalRefunds = dashboard.RefundTotal;
            RefundCount = dashboard.RefundCount;

            var byPaymentType = await mediator.Send(new GetRevenueByPaymentTypeQuery(from, to));
            CashPercentage = byPaymentType.FirstOrDefault(p => p.PaymentType == "Cash")?.Percentage ?? 0;
            CardPercentage = byPaymentType.FirstOrDefault(p => p.PaymentType == "Card")?.Percentage ?? 0;
            MaxPaymentRevenue = byPaymentType.Count > 0 ? (double)byPaymentType.Max(p => p.TotalAmount) : 1;
            Fill(RevenueByPaymentType, byPaymentType);
            Fill(TopSellers, await mediator.Send(new GetTopSellersQuery(from, to)));
            Fill(ProductsSales, await mediator.Send(new GetSalesByProductQuery(from, to)));
            Fill(CategoriesSales, await mediator.Send(new GetSalesByCategoryQuery(from, to)));
            Fill(DailySummary, await mediator.Send(new GetDailySummaryQuery(from, to)));
            Fill(InvoiceTypeBreakdown, await mediator.Send(new GetInvoicesByTypeQuery(from, to)));
        }
        catch (ValidationException ex)
        {
            ExportErrorMessage = string.Join(" ", ex.Errors.Select(e => e.ErrorMessage).Distinct());
        }
        catch (Exception ex)
        {
            ExportErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        ExportSuccessMessage = null;
        ExportErrorMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            LastExportPdf = await mediator.Send(new ExportReportPdfCommand(DateFrom, DateTo, ReportKind.Overview));
            var saved = await PdfFileSaver.SaveAsync(LastExportPdf, $"Report-{DateFrom:yyyyMMdd}-{DateTo:yyyyMMdd}.pdf");
            // A null name from the saver is a cancelled save, not an error.
            ExportSuccessMessage = saved != null ? $"Saved: {saved}" : "Save cancelled";
        }
        catch (ValidationException ex)
        {
            ExportErrorMessage = string.Join(" ", ex.Errors.Select(e => e.ErrorMessage).Distinct());
        }
        catch (Exception ex)
        {
            ExportErrorMessage = ex.Message;
        }
    }

    private static void Fill<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items) target.Add(item);
    }
}
