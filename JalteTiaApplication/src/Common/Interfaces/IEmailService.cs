/*
 * Emails a receipt to one address, attaching the invoice and slip PDFs passed as bytes.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface IEmailService
{
    Task SendReceiptAsync(string toEmail, byte[] invoicePdf, byte[] slipPdf, string invoiceNumber);
}
