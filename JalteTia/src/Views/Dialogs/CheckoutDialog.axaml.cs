using Avalonia.Controls;
using Avalonia.Interactivity;
using JalteTia.ViewModels.Dialogs;

namespace JalteTia.Views.Dialogs;

/// <summary>
/// The stay's folio with room service, adjustments, line removal and rate override, and the
/// checkout; closes with the checkout response, or null when closed without checking out.
/// </summary>
public partial class CheckoutDialog : Window
{
    public CheckoutDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // The folio's own dialogs (room service, adjustment, rate override) open over this window.
        if (DataContext is CheckoutDialogViewModel viewModel)
            viewModel.OwnerWindow = this;
    }

    private async void OnSubmit(object? sender, RoutedEventArgs e)
    {
        if (DataContext is CheckoutDialogViewModel viewModel && await viewModel.SubmitAsync())
            Close(viewModel.Result);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
