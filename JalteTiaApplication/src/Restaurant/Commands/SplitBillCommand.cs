/*
 * MediatR request to split one order's bill into the given groups for the named cashier; it
 * returns a SplitBillResponse.
 */
using System.Collections.Generic;
using MediatR;

namespace JalteTia.Application.Restaurant.Commands;

public record SplitBillCommand(
    int                       OrderId,
    int                       CashierId,
    string                    CashierName,
    List<SplitGroupDto>       Groups) : IRequest<SplitBillResponse>;
