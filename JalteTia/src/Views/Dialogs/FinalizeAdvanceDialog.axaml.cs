using Avalonia.Controls;
using Avalonia.Interactivity;
using JalteTia.Application.Advance.Commands;
using JalteTia.ViewModels.Dialogs;

namespace JalteTia.Views.Dialogs;

/// <summary>
/// Finalizes an advance collection: the final invoice's items and the payments of the residual.
/// Closes with the signed final invoice, or null when cancelled.
/// </summary>
public partial class FinalizeAdvanceDialog : Window
{
    public FinalizeAdvanceDialog()
    {
        InitializeComponent();
    }

    public static Task<FinalizeAdvanceCollectionResponse?> ShowAsync(Window owner, FinalizeAdvanceViewModel viewModel)
        => new FinalizeAdvanceDialog { DataContext = viewModel }.ShowDialog<FinalizeAdvanceCollectionResponse?>(owner);

    private async void OnSubmit(object? sender, RoutedEventArgs e)
    {
        // A failed submit leaves its message on the view model and the dialog open.
        if (DataContext is FinalizeAdvanceViewModel viewModel && await viewModel.Submit() is { } response)
            Close(response);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
