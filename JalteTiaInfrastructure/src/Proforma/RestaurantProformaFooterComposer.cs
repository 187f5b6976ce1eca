/*
 * Builds the text that closes a restaurant proforma: one database query fetches the order's table
 * name and cashier name, which are joined with the proforma number given by the caller.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Infrastructure.Proforma;

public class RestaurantProformaFooterComposer : IProformaFooterComposer
{
    private readonly IJalteTiaDbContext _dbContext;

    public RestaurantProformaFooterComposer(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// FirstAsync throws if no order has this id; a missing table or cashier only leaves that name
    /// null.
    /// </summary>
    public async Task<string> ComposeFooterAsync(int orderId, int proformaNumber, CancellationToken cancellationToken)
    {
        // Footer = "Table: {TableName} · Waiter: {CashierName} · Proforma #{proformaNumber}"
        var info = await _dbContext.Orders
            .Where(o => o.Id == orderId)
            .Select(o => new
            {
                TableName = _dbContext.Tables.Where(t => t.Id == o.TableId).Select(t => t.Name).FirstOrDefault(),
                CashierName = _dbContext.Cashiers.Where(c => c.Id == o.CashierId).Select(c => c.Name).FirstOrDefault()
            })
            .FirstAsync(cancellationToken);

        // A null name interpolates as empty text, so an order without a table yields "Table:  ·
        // Waiter: …".
        return $"Table: {info.TableName} · Waiter: {info.CashierName} · Proforma #{proformaNumber}";
    }
}
