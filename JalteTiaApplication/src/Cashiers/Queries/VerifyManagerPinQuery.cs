/*
 * MediatR request carrying a PIN, answered with a success flag; manager name and cashier id
 * default to null.
 */
using MediatR;

namespace JalteTia.Application.Cashiers.Queries;

public record VerifyManagerPinQuery(string Pin) : IRequest<VerifyManagerPinResponse>;

public record VerifyManagerPinResponse(
    bool IsSuccess,
    string? ManagerName = null,
    int? CashierId = null
);
