using JalteTia.Application.Common.Models.Receipts;
using MediatR;

namespace JalteTia.Application.Reports.Commands;

/// <summary>
/// Builds the report PDF of kind Kind for the dates DateFrom to DateTo.
/// </summary>
public record ExportReportPdfCommand(DateTime DateFrom, DateTime DateTo, ReportKind Kind) : IRequest<byte[]>;
