using Avalonia.Controls;
using Avalonia.Interactivity;
using JalteTia.Application.Advance.Commands;
using JalteTia.ViewModels.Dialogs;

namespace JalteTia.Views.Dialogs;

/// <summary>
/// Adds an advance sale or an advance refund to an open collection (the view model's IsRefund
/// says which). Closes with the signed invoice, or null when cancelled.
/// </summary>
public partial class AdvanceLineDialog : Window
{
    public AdvanceLineDialog()
    {
        InitializeComponent();
    }

    public static Task<AddAdvanceSaleResponse?> ShowSaleAsync(Window owner, AdvanceLineViewModel viewModel)
    {
        viewModel.IsRefund = false;
        return new AdvanceLineDialog { DataContext = viewModel }.ShowDialog<AddAdvanceSaleResponse?>(owner);
    }

    public static Task<AddAdvanceRefundResponse?> ShowRefundAsync(Window owner, AdvanceLineViewModel viewModel)
    {
        viewModel.IsRefund = true;
        return new AdvanceLineDialog { DataContext = viewModel }.ShowDialog<AddAdvanceRefundResponse?>(owner);
    }

    private async void OnSubmit(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not AdvanceLineViewModel viewModel)
            return;
        // A failed submit leaves its message on the view model and the dialog open.
        object? response = viewModel.IsRefund ? await viewModel.SubmitRefund() : await viewModel.SubmitSale();
        if (response is not null)
            Close(response);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
