using Avalonia.Controls;
using Avalonia.Interactivity;
using JalteTia.ViewModels.Dialogs;

namespace JalteTia.Views.Dialogs;

/// <summary>Closes with true once the view model's submit succeeded; a refusal stays on the form.</summary>
public partial class ChargeToRoomPickerDialog : Window
{
    public ChargeToRoomPickerDialog()
    {
        InitializeComponent();
    }

    private async void OnSubmit(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ChargeToRoomPickerDialogViewModel viewModel && await viewModel.SubmitAsync())
            Close(true);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(false);
}
