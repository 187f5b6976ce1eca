using JalteTia.Domain.Enums;
using MediatR;

namespace JalteTia.Application.Restaurant.Commands;

// Requests and responses of the restaurant command handlers in this folder.

public record OpenTableOrderCommand(int TableId, int CashierId) : IRequest<OpenTableOrderResponse>;
public record OpenTableOrderResponse(int OrderId);

public record AddItemToOrderCommand(int OrderId, int ProductId, int Quantity, int CashierId) : IRequest;
public record ChangeOrderItemQuantityCommand(int OrderItemId, int Quantity) : IRequest;
public record CancelTableOrderCommand(int OrderId) : IRequest;

public record PayTableCommand(int OrderId, int CashierId) : IRequest<PayTableResponse>;
public record PayTableResponse(int SaleId, decimal Total);

public record SplitGroupDto(int ProductId, int GroupNumber);
public record SplitBillResponse(List<int> SaleIds);

public record TransferTableCommand(int FromTableId, int ToTableId) : IRequest;
public record MergeTablesCommand(int TableId1, int TableId2) : IRequest;
public record UnmergeTablesCommand(int TableId) : IRequest;

public record CreateFloorCommand(string Name, int SortOrder) : IRequest<CreateFloorResponse>;
public record CreateFloorResponse(int Id);
public record UpdateFloorCommand(int FloorId, string Name, int SortOrder) : IRequest;

public record CreateTableCommand(
    string Name,
    int FloorId,
    int Seats,
    TableShape Shape,
    double PositionX,
    double PositionY,
    double Width,
    double Height) : IRequest<CreateTableResponse>;
public record CreateTableResponse(int Id);

public record UpdateTableCommand(
    int TableId,
    string Name,
    int Seats,
    TableShape Shape,
    double PositionX,
    double PositionY,
    double Width,
    double Height) : IRequest;
public record DeleteTableCommand(int TableId) : IRequest;
