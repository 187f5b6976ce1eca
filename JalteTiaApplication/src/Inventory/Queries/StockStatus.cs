/*
 * Stock levels; Ok is zero, so it is the default value.
 */
namespace JalteTia.Application.Inventory.Queries;

public enum StockStatus
{
    Ok,
    Low,
    Out,
}
