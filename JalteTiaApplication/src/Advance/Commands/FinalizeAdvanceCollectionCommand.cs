/*
 * MediatR request whose sender receives a FinalizeAdvanceCollectionResponse.
 */
using JalteTia.Application.Advance.Models;
using JalteTia.Application.Finance.Payments.Commands;
using MediatR;

namespace JalteTia.Application.Advance.Commands;

/// <summary>
/// Generated record equality compares the two lists by reference, not by their items.
/// </summary>
public record FinalizeAdvanceCollectionCommand(
    string AnchorInvoiceNumber,
    IReadOnlyList<AdvanceLineItem> FinalItems,
    IReadOnlyList<PaymentRow> Payments,
    int CashierId) : IRequest<FinalizeAdvanceCollectionResponse>;
