using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using JalteTia.Application.Common.Helpers;
using System.IO;
using System;
using System.Threading.Tasks;

namespace JalteTia.Views.Dialogs;

/// <summary>
/// Displays a receipt dialog with invoice details and a QR code.
/// </summary>
public partial class ReceiptDialog : Window
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiptDialog"/> class.
    /// </summary>
    public ReceiptDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shows the receipt dialog asynchronously.
    /// </summary>
    /// <param name="owner">The owner window.</param>
    /// <param name="model">The receipt data model.</param>
    /// <param name="serviceProvider">Optional service provider for action commands.</param>
    public static async Task ShowAsync(
        Window owner,
        ReceiptDialogModel model,
        IServiceProvider? serviceProvider = null)
    {
        // N2 follows the current culture, e.g. 1234.5 shows as 1,234.50 under en-US.
        ReceiptDialog window = new()
        {
            HeadingBlock = { Text = model.Title },
            InvoiceNumberBlock = { Text = model.InvoiceNumber },
            TotalBlock = { Text = model.TotalAmount.ToString("N2") }
        };

        // The journal is split so the QR image sits between its head and tail text.
        Application.Common.Helpers.JournalQrSplit journal =
            Application.Common.Helpers.JournalLayout.SplitAtMarker(model.Journal);
        window.JournalBlock.Text = journal.Head;
        window.TailBlock.Text = journal.Tail;

        // Actions need both a provider and a positive invoice id; otherwise DataContext stays
        // null, the actions panel stays hidden and the email overlay falls back to hidden.
        if (serviceProvider is not null && model.FiscalInvoiceId is > 0)
        {
            window.DataContext = new JalteTia.ViewModels.Dialogs.ReceiptDialogViewModel(
                serviceProvider,
                model.FiscalInvoiceId.Value,
                model.InvoiceNumber);
            window.ActionsPanel.IsVisible = true;
        }

        if (!string.IsNullOrWhiteSpace(model.QrBase64))
        {
            // Bad base64 or undecodable image data hides the QR rather than failing the dialog.
            try
            {
                byte[] qrBytes = Convert.FromBase64String(model.QrBase64);
                using MemoryStream ms = new(qrBytes);
                Bitmap qrBitmap = new(ms);

                window.QrImage.Source = qrBitmap;
            }
            catch
            {
                // Fallback to no QR if invalid
                window.QrImage.IsVisible = false;
            }
        }
        else
        {
            window.QrImage.IsVisible = false;
        }

        // Completes only once the dialog is closed.
        await window.ShowDialog(owner);
    }

    private void OnClose(object? sender, RoutedEventArgs e) => Close();

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key is Key.Return or Key.Escape)
        {
            Close();
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }
}
