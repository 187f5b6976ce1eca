using Avalonia.Controls;
using Avalonia.Interactivity;
using JalteTia.ViewModels.Dialogs;

namespace JalteTia.Views.Dialogs;

/// <summary>Closes with the adjustment form data, or null when cancelled.</summary>
public partial class AdjustmentDialog : Window
{
    public AdjustmentDialog()
    {
        InitializeComponent();
    }

    private void OnSubmit(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AdjustmentDialogViewModel viewModel && viewModel.TryBuildData(out var data))
            Close(data);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
