using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Fiscalization.Commands;

/// <summary>
/// What a refund or a cancellation pays back, added as a sale with status Refund in the cashier's
/// open shift; the shift's X-report and close subtract its cash from the expected cash.
/// </summary>
internal static class ShiftRefundSale
{
    public static async Task AddAsync(IJalteTiaDbContext dbContext, int cashierId,
        List<SdcPaymentItem> payments, CancellationToken cancellationToken)
    {
        var shiftId = await dbContext.Shifts
            .Where(s => s.CashierId == cashierId && s.Status == ShiftStatus.Open)
            .Select(s => (int?)s.Id)
            .FirstOrDefaultAsync(cancellationToken);
        var total = payments.Sum(p => p.Amount);
        dbContext.Sales.Add(new Sale
        {
            CashierId = cashierId,
            ShiftId = shiftId,
            Status = SaleStatus.Refund,
            Subtotal = total,
            Total = total,
            CreatedAt = DateTime.UtcNow,
            Payments = payments
                .Select(p => new SalePayment { PaymentType = Enum.Parse<PaymentType>(p.PaymentType), Amount = p.Amount })
                .ToList()
        });
    }
}
