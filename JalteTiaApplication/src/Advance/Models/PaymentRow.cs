using JalteTia.Domain.Enums;

namespace JalteTia.Application.Advance.Models;

/// <summary>
/// One payment of an advance invoice.
/// </summary>
public record PaymentRow(PaymentType PaymentType, decimal Amount);
