/*
 * MediatR request to open an advance collection from line items and payment rows for a cashier,
 * with a nullable customer, answered by OpenAdvanceCollectionResponse.
 */
using MediatR;
using JalteTia.Application.Advance.Models;
namespace JalteTia.Application.Advance.Commands;

public record OpenAdvanceCollectionCommand(
    int? CustomerId,
    IReadOnlyList<AdvanceLineItem> Items,
    IReadOnlyList<PaymentRow> Payments,
    int CashierId) : IRequest<OpenAdvanceCollectionResponse>;
