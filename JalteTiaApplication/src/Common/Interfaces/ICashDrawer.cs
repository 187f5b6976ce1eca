/*
 * Cash drawer abstraction with an asynchronous kick returning a bool, plus an availability flag.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface ICashDrawer
{
    Task<bool> KickAsync();
    bool IsAvailable { get; }
}
