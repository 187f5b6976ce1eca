/*
 * Builds the floor plan: floors in sort order, each with its active tables and, per table, an
 * occupied flag plus a summary of its open order. Floors, tables and open orders come from three
 * queries and are joined in memory.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Restaurant.Queries;

public class GetFloorsHandler : IRequestHandler<GetFloorsQuery, GetFloorsResponse>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetFloorsHandler(IJalteTiaDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<GetFloorsResponse> Handle(GetFloorsQuery query, CancellationToken cancellationToken)
    {
        var floors = await _dbContext.Floors
            .OrderBy(f => f.SortOrder)
            .ToListAsync(cancellationToken);

        // Inactive tables are left out of every floor and of the open-order lookup below.
        var tables = await _dbContext.Tables
            .Where(t => t.IsActive)
            .ToListAsync(cancellationToken);

        var tableIds = tables.Select(t => t.Id).ToList();

        var openOrders = await _dbContext.Orders
            .Where(o => o.Status == OrderStatus.Open && tableIds.Contains(o.TableId))
            .Select(o => new
            {
                TableId = o.TableId,
                OrderId = o.Id,
                CreatedAt = o.CreatedAt,
                Total = o.Items.Sum(i => i.UnitPrice * i.Quantity),
                ItemCount = o.Items.Count
            })
            .ToListAsync(cancellationToken);

        // If a table has more than one open order, only the first one returned is kept.
        var ordersByTable = openOrders
            .GroupBy(o => o.TableId)
            .ToDictionary(g => g.Key, g => (OrderId: g.First().OrderId, OpenedAt: g.First().CreatedAt, Total: g.First().Total, ItemCount: g.First().ItemCount));

        // A table is "occupied" if it has an open order or its stored status is Occupied; in the
        // second case alone, its active-order fields are null. A floor with no active tables gets
        // an empty list.
        var floorDtos = floors.Select(f => new FloorDto(
            Id: f.Id,
            Name: f.Name,
            SortOrder: f.SortOrder,
            Tables: tables
                .Where(t => t.FloorId == f.Id)
                .Select(t => new TableDto(
                    Id: t.Id,
                    Name: t.Name,
                    Seats: t.Seats,
                    Shape: t.Shape.ToString(),
                    PositionX: t.PositionX,
                    PositionY: t.PositionY,
                    Width: t.Width,
                    Height: t.Height,
                    Status: ordersByTable.ContainsKey(t.Id) || t.Status == TableStatus.Occupied ? "occupied" : "available",
                    ActiveOrderId: ordersByTable.TryGetValue(t.Id, out var order0) ? order0.OrderId : null,
                    ActiveOrderOpenedAt: ordersByTable.TryGetValue(t.Id, out var order) ? order.OpenedAt : null,
                    ActiveOrderTotal: ordersByTable.TryGetValue(t.Id, out var order2) ? order2.Total : null,
                    ActiveOrderItemCount: ordersByTable.TryGetValue(t.Id, out var order3) ? order3.ItemCount : null
                )).ToList()
        )).ToList();

        return new GetFloorsResponse(floorDtos);
    }
}
