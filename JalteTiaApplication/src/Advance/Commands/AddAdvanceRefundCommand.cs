using JalteTia.Application.Advance.Models;
using MediatR;

namespace JalteTia.Application.Advance.Commands;

/// <summary>
/// Record equality compares Items and Payments by list reference, not contents.
/// </summary>
public record AddAdvanceRefundCommand(
    string AnchorInvoiceNumber,
    IReadOnlyList<AdvanceLineItem> Items,
    IReadOnlyList<PaymentRow> Payments,
    int CashierId) : IRequest<AddAdvanceRefundResponse>;
