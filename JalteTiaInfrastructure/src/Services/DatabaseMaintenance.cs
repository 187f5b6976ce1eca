/*
 * Exposes the database file path and clears every pooled SQLite connection, which releases pooled
 * handles held on that file.
 */
using JalteTia.Application.Common.Interfaces;
using Microsoft.Data.Sqlite;

namespace JalteTia.Infrastructure.Services;

public sealed class DatabaseMaintenance : IDatabaseMaintenance
{
    private readonly DatabasePath _databasePath;

    public DatabaseMaintenance(DatabasePath databasePath)
    {
        _databasePath = databasePath;
    }

    public string DatabaseFilePath => _databasePath.Path;

    public void ReleaseConnectionPools()
    {
        SqliteConnection.ClearAllPools();
    }
}
