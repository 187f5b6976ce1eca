using Avalonia.Controls;
using Avalonia.Interactivity;
using JalteTia.Application.Advance.Commands;
using JalteTia.ViewModels.Dialogs;

namespace JalteTia.Views.Dialogs;

/// <summary>
/// Opens an advance collection: optional customer, free-text items and payments. Closes with the
/// signed opening invoice, or null when cancelled.
/// </summary>
public partial class OpenAdvanceCollectionDialog : Window
{
    public OpenAdvanceCollectionDialog()
    {
        InitializeComponent();
    }

    public static Task<OpenAdvanceCollectionResponse?> ShowAsync(Window owner, OpenAdvanceCollectionViewModel viewModel)
        => new OpenAdvanceCollectionDialog { DataContext = viewModel }.ShowDialog<OpenAdvanceCollectionResponse?>(owner);

    private async void OnSubmit(object? sender, RoutedEventArgs e)
    {
        // A failed submit leaves its message on the view model and the dialog open.
        if (DataContext is OpenAdvanceCollectionViewModel viewModel && await viewModel.Submit() is { } response)
            Close(response);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
