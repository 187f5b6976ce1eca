namespace JalteTia.Application.Reports.Queries;

/// <summary>
/// Revenue of one payment type and its share of all revenue, in percent.
/// </summary>
public record PaymentTypeRevenueDto(string PaymentType, decimal TotalAmount, decimal Percentage);
