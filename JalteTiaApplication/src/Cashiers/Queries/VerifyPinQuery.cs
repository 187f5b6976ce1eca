/*
 * MediatR request carrying a PIN, answered with a cashier id, name and role, all required and with
 * no success flag.
 */
using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Cashiers.Queries;

public record VerifyPinQuery(string Pin) : IRequest<VerifyPinResponse>;

public record VerifyPinResponse(
    int CashierId,
    string CashierName,
    CashierRole Role
);
