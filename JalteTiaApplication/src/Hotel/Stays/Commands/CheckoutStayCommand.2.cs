/*
 * Defines the MediatR request for checking out a stay, carrying the amount, payment method data
 * and responsible person, and answered with a CheckoutStayResponse.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Hotel.Orders.Commands;
using JalteTia.Domain.Hotel.Orders;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;

namespace JalteTia.Application.Hotel.Stays.Commands
{
    public record CheckoutStayCommand(int StayId, decimal Amount, string PaymentMethodData, int ResponsiblePersonId) : IRequest<CheckoutStayResponse>;
}
