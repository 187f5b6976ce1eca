using MediatR;
using JalteTia.Application.Common;
using JalteTia.Application.Receipts.Commands;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Receipts.Commands;

/// <summary>
/// MediatR routes this to exactly one handler, which returns a CreateFiscalCopyResponse for the
/// referenced invoice.
/// </summary>
public record CreateFiscalCopyCommand(string OriginalInvoiceNumber, int CashierId, string CashierName) : IRequest<CreateFiscalCopyResponse>;
