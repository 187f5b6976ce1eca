/*
 * Drives a customer-facing display through idle, cart, payment and thank-you views, with an
 * enabled flag callers can check.
 */
using JalteTia.Application.Common.Models;

namespace JalteTia.Application.Common.Interfaces;

public interface ICustomerDisplay
{
    void ShowIdle();
    void ShowCart(IReadOnlyList<DisplayItem> items, decimal total);
    void ShowPayment(decimal total, decimal tendered, decimal change);
    void ShowThankYou();
    bool IsEnabled { get; }
}
