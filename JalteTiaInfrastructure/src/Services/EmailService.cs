/*
 * Sends an invoice email with two PDF attachments over SMTP. It reads the server and sender
 * settings from the settings service at send time, so changes apply to the next send. It builds an
 * HTML body that names both attachments, connects, authenticates only when a username is set,
 * sends and disconnects. A missing host or sender address throws before any message is built.
 */
using JalteTia.Application.Common.Interfaces;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace JalteTia.Infrastructure.Services;

public class EmailService : IEmailService
{
    private readonly ISettingsService _settingsService;

    public EmailService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public async Task SendReceiptAsync(string toEmail, byte[] invoicePdf, byte[] slipPdf, string invoiceNumber)
    {
        var host = await _settingsService.GetAsync("Email.SmtpHost");
        var portStr = await _settingsService.GetAsync("Email.SmtpPort", "587");
        var username = await _settingsService.GetAsync("Email.SmtpUsername");
        var password = await _settingsService.GetAsync("Email.SmtpPassword");
        var useSslStr = await _settingsService.GetAsync("Email.SmtpUseSsl", "true");
        var fromAddress = await _settingsService.GetAsync("Email.FromAddress");
        var fromName = await _settingsService.GetAsync("Email.FromName", "FiscoBridge POS");
        // The company name defaults to the sender name, so the subject and footer fall back to it
        // when no branding name is stored.
        var companyName = await _settingsService.GetAsync("Branding.CompanyName", fromName);

        if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(fromAddress))
            throw new InvalidOperationException("SMTP not configured. Set email settings first.");

        // The port falls back to 587 both when the setting is absent and when it does not parse as
        // an integer.
        var port = int.TryParse(portStr, out var p) ? p : 587;
        // Only the text "true", in any letter case, turns encryption on. Any other value, such as
        // "yes", turns it off.
        var useSsl = string.Equals(useSslStr, "true", StringComparison.OrdinalIgnoreCase);

        var message = new MimeMessage();
        message.From.Add(new MailboxAddress(fromName ?? "FiscoBridge POS", fromAddress));
        // Parse throws on a malformed recipient address, before any connection is opened.
        message.To.Add(MailboxAddress.Parse(toEmail));
        message.Subject = $"Invoice #{invoiceNumber} — {companyName}";

        var body = new BodyBuilder
        {
            HtmlBody = $@"<div style=""font-family: Arial, sans-serif; max-width: 600px; margin: 0 auto;"">
    <h2 style=""color: #0D9488;"">Invoice #{invoiceNumber}</h2>
    <p>Dear Customer,</p>
    <p>Please find attached your invoice and fiscal slip for invoice <strong>#{invoiceNumber}</strong>.</p>
    <p>Attachments:</p>
    <ul>
        <li><strong>Invoice-{invoiceNumber}.pdf</strong> — Detailed invoice with line items and totals</li>
        <li><strong>Slip-{invoiceNumber}.pdf</strong> — Fiscal slip with QR verification code</li>
    </ul>
    <p>Thank you for your purchase.</p>
    <hr style=""border: none; border-top: 1px solid #e5e7eb; margin: 20px 0;"" />
    <p style=""color: #9CA3AF; font-size: 12px;"">{companyName}</p>
</div>"
        };

        body.Attachments.Add($"Invoice-{invoiceNumber}.pdf", invoicePdf, ContentType.Parse("application/pdf"));
        body.Attachments.Add($"Slip-{invoiceNumber}.pdf", slipPdf, ContentType.Parse("application/pdf"));

        message.Body = body.ToMessageBody();

        using var client = new SmtpClient();
        // The SSL flag selects STARTTLS on a plain connection rather than an implicitly encrypted
        // one. When the flag is off, no encryption is used.
        await client.ConnectAsync(host, port, useSsl ? SecureSocketOptions.StartTls : SecureSocketOptions.None);

        if (!string.IsNullOrWhiteSpace(username))
            await client.AuthenticateAsync(username, password ?? "");

        await client.SendAsync(message);
        // Passing true sends QUIT to the server before the connection closes.
        await client.DisconnectAsync(true);
    }
}
