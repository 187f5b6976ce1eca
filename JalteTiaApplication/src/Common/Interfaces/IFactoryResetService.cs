/*
 * Exposes a single asynchronous reset operation that takes no parameters and returns no result.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface IFactoryResetService
{
    Task ResetAsync();
}
