using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Hotel.Stays.Commands;

/// <summary>
/// Checks out a stay, returning a <see cref="CheckoutStayResponse"/>.
/// </summary>
public record CheckoutStayCommand(
    int StayId,
    PaymentType PaymentType,
    int CashierId,
    string CashierName,
    int ShiftId
) : IRequest<CheckoutStayResponse>;

public record CheckoutStayResponse(int FiscalInvoiceId, string InvoiceNumber, string InvoiceCounter, decimal TotalAmount, string VerificationUrl, string VerificationQRCode, string Journal);
