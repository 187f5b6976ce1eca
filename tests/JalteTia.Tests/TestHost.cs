using JalteTia.Application;
using JalteTia.Infrastructure;
using JalteTia.Infrastructure.Persistence;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JalteTia.Tests;

/// <summary>
/// The program's service registrations over a fresh per-test app-data folder, with the SQLite file
/// migrated by the real migrations.
/// </summary>
public sealed class TestHost : IDisposable
{
    public string DataDir { get; }
    public ServiceProvider Services { get; }

    public TestHost()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "jaltetia-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        // The infrastructure keeps its database under the per-user application data folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataDir);

        var services = new ServiceCollection();
        // The program's own registrations (application, infrastructure and UI).
        CompositionRoot.ConfigureServices(services);
        Services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });

        using var scope = Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>().Database.Migrate();
    }

    public async Task<T> Send<T>(IRequest<T> request)
    {
        using var scope = Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IMediator>().Send(request);
    }

    public async Task Send(IRequest request)
    {
        using var scope = Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IMediator>().Send(request);
    }

    public void Dispose()
    {
        Services.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
