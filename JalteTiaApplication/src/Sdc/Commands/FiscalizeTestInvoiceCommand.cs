/*
 * Defines a MediatR request carrying a request id, cashier details and a training-mode flag,
 * answered by a FiscalizeTestInvoiceResponse handler.
 */
using MediatR;

namespace JalteTia.Application.Sdc.Commands;

public record FiscalizeTestInvoiceCommand(
    Guid RequestId,
    int CashierId,
    string CashierName,
    bool UseTrainingMode
) : IRequest<FiscalizeTestInvoiceResponse>;
