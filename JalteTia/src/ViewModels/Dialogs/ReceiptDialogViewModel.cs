/*
 * Drives the receipt output dialog for one invoice. Each command builds a PrintReceiptCommand for
 * that invoice with an output type, sends it through a mediator resolved from a new DI scope, and
 * reports the outcome in StatusMessage. IsBusy stays set for the whole request and is reset in a
 * finally block, even when the send throws. PDF outputs go to PdfFileSaver under a name built from
 * the invoice number. Email is a two-step flow: ShowEmailPrompt opens the prompt and
 * SendEmailAsync checks the address and sends.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Application.Receipts.Commands;
using JalteTia.Domain.Enums;
using JalteTia.Services;
using Microsoft.Extensions.DependencyInjection;
using MediatR;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// ViewModel for the print-receipt choice dialog.
/// Offers: thermal print, save slip PDF, save invoice PDF, send invoice by email.
/// </summary>
public partial class ReceiptDialogViewModel : ObservableObject
{
    /// <summary>
    /// Used to create a new scope for each request, so the services resolved for one send are
    /// disposed along with that scope.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public int InvoiceId { get; }
    public string InvoiceNumber { get; }

    [ObservableProperty] private bool _isEmailPromptVisible;
    [ObservableProperty] private string _emailAddress = string.Empty;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private bool _isBusy;

    public ReceiptDialogViewModel(IServiceProvider serviceProvider, int invoiceId, string invoiceNumber)
    {
        _serviceProvider = serviceProvider;
        InvoiceId    = invoiceId;
        InvoiceNumber = invoiceNumber;
    }

    /// <summary>
    /// Thermal printing passes no recipient and reports "Sent to printer" on success.
    /// </summary>
    [RelayCommand]
    private async Task PrintThermalAsync() => await SendAsync(ReceiptOutputType.ThermalPrint);

    [RelayCommand]
    private async Task SaveSlipPdfAsync()
        => await SavePdfAsync(ReceiptOutputType.SlipPdf, $"Slip-{InvoiceNumber}.pdf");

    /// <summary>
    /// The suggested file name contains the invoice number, so "INV-7" gives "Invoice-INV-7.pdf".
    /// </summary>
    [RelayCommand]
    private async Task SaveInvoicePdfAsync()
        => await SavePdfAsync(ReceiptOutputType.InvoicePdf, $"Invoice-{InvoiceNumber}.pdf");

    [RelayCommand]
    private void ShowEmailPrompt()
    {
        // Resets the address and any earlier status each time the prompt opens, so a previous
        // entry is not reused.
        EmailAddress = string.Empty;
        StatusMessage = null;
        IsEmailPromptVisible = true;
    }

    [RelayCommand]
    private void CancelEmailPrompt() => IsEmailPromptVisible = false;

    [RelayCommand]
    private async Task SendEmailAsync()
    {
        // A blank address only sets a message. The prompt stays open and no request is sent.
        if (string.IsNullOrWhiteSpace(EmailAddress))
        {
            StatusMessage = "Enter an email address";
            return;
        }

        // The prompt is hidden before sending, so the result message appears after the prompt has
        // closed.
        IsEmailPromptVisible = false;
        IsBusy = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var cmd = new PrintReceiptCommand(
                InvoiceId,
                ReceiptOutputType.EmailPdf,
                EmailAddress.Trim());
            var result = await mediator.Send(cmd);
            // Uses a generic text when a failed result has no error message.
            StatusMessage = result.Success ? "Email sent" : result.ErrorMessage ?? "Email failed";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task SendAsync(ReceiptOutputType type)
    {
        IsBusy = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // Passes a null recipient because this output is not email.
            var result = await mediator.Send(new PrintReceiptCommand(InvoiceId, type, null));
            StatusMessage = result.Success ? "Sent to printer" : result.ErrorMessage ?? "Print failed";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task SavePdfAsync(ReceiptOutputType type, string fileName)
    {
        IsBusy = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var result = await mediator.Send(new PrintReceiptCommand(InvoiceId, type, null));
            // A successful result with no PDF bytes is handled like a failure, and without an
            // error message it shows "PDF generation failed".
            if (result.Success && result.PdfBytes != null)
            {
                var saved = await PdfFileSaver.SaveAsync(result.PdfBytes, fileName);
                // A null path from the saver is reported as a cancelled save rather than an error.
                StatusMessage = saved != null ? $"Saved: {saved}" : "Save cancelled";
            }
            else
            {
                StatusMessage = result.ErrorMessage ?? "PDF generation failed";
            }
        }
        finally
        {
            IsBusy = false;
        }
    }
}
