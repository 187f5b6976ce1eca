/*
 * Wipes the SQLite database by deleting its file and its WAL and shared-memory side files. It then
 * recreates the schema by running migrations through a context taken from a new scope.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Infrastructure.Persistence;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Infrastructure.Services;

public class FactoryResetService : IFactoryResetService
{
    private readonly DatabasePath _databasePath;
    private readonly IServiceProvider _serviceProvider;

    public FactoryResetService(DatabasePath databasePath, IServiceProvider serviceProvider)
    {
        _databasePath = databasePath;
        _serviceProvider = serviceProvider;
    }

    public async Task ResetAsync()
    {
        // Pooled connections are cleared first, because an open handle can keep the file from
        // being deleted.
        SqliteConnection.ClearAllPools();

        if (File.Exists(_databasePath.Path))
            File.Delete(_databasePath.Path);

        var walPath = _databasePath.Path + "-wal";
        var shmPath = _databasePath.Path + "-shm";
        if (File.Exists(walPath)) File.Delete(walPath);
        if (File.Exists(shmPath)) File.Delete(shmPath);

        // A new scope provides a fresh context, so migrations run against the newly emptied file.
        using var scope = _serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>();
        await db.Database.MigrateAsync();
    }
}
