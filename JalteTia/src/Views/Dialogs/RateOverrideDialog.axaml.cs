using Avalonia.Controls;
using Avalonia.Interactivity;
using JalteTia.ViewModels.Dialogs;

namespace JalteTia.Views.Dialogs;

/// <summary>Closes with the new override (a null rate clears it), or null when cancelled.</summary>
public partial class RateOverrideDialog : Window
{
    public RateOverrideDialog()
    {
        InitializeComponent();
    }

    private void OnApply(object? sender, RoutedEventArgs e)
    {
        if (DataContext is RateOverrideDialogViewModel viewModel && viewModel.TryBuildApplyData(out var data))
            Close(data);
    }

    private void OnClear(object? sender, RoutedEventArgs e)
    {
        if (DataContext is RateOverrideDialogViewModel viewModel && viewModel.TryBuildClearData(out var data))
            Close(data);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
