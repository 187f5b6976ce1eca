/*
 * Renders slip, invoice and report data into PDF documents, each returned asynchronously as a byte
 * array.
 */
using JalteTia.Application.Common.Models.Receipts;

namespace JalteTia.Application.Common.Interfaces;

public interface IPdfGenerator
{
    Task<byte[]> GenerateSlipPdfAsync(ThermalReceiptData data);
    Task<byte[]> GenerateInvoicePdfAsync(PdfInvoiceData data);
    Task<byte[]> GenerateReportPdfAsync(ReportPdfData data);
}
