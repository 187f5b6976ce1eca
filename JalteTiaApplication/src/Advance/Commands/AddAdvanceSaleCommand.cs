/*
 * MediatR request carrying an anchor invoice number, line items, payments and cashier id; its
 * handler returns an AddAdvanceSaleResponse.
 */
using JalteTia.Application.Advance.Models;
using MediatR;

namespace JalteTia.Application.Advance.Commands;

public record AddAdvanceSaleCommand(
    string AnchorInvoiceNumber,
    IReadOnlyList<AdvanceLineItem> Items,
    IReadOnlyList<PaymentRow> Payments,
    int CashierId
) : IRequest<AddAdvanceSaleResponse>;
