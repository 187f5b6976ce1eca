namespace JalteTia.Application.Proforma.Commands
{
    /// <summary>
    /// Risposta dell'emissione bozza proforma
    /// </summary>
    public record IssueProformaResponse(
        int FiscalInvoiceId,
        string InvoiceNumber,
        string Journal,
        string? VerificationQRCode,
        string? VerificationUrl,
        string FooterText,
        decimal TotalAmount
    );
}
