using Avalonia.Controls;
using Avalonia.Interactivity;
using JalteTia.ViewModels.Dialogs;

namespace JalteTia.Views.Dialogs;

/// <summary>Walk-in check-in; closes with true once the stay is open, a refusal stays on the form.</summary>
public partial class WalkInDialog : Window
{
    public WalkInDialog()
    {
        InitializeComponent();
    }

    private async void OnSubmit(object? sender, RoutedEventArgs e)
    {
        if (DataContext is WalkInDialogViewModel viewModel && await viewModel.SubmitAsync())
            Close(true);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(false);
}
