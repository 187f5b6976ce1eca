/*
 * Carries the total amount and number of payments for one payment type.
 */
namespace JalteTia.Application.Shifts.Commands;

public record PaymentTypeSummary(string PaymentType, decimal Amount, int Count);
