/*
 * Exposes the database file path and a call that releases pooled connections.
 */
namespace JalteTia.Application.Common.Interfaces;

public interface IDatabaseMaintenance
{
    string DatabaseFilePath { get; }
    void ReleaseConnectionPools();
}
