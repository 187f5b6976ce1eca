using JalteTia.Application;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Infrastructure;
using JalteTia.Infrastructure.Persistence;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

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

    /// <summary>Reads the database in a scope of its own.</summary>
    public T Query<T>(Func<JalteTiaDbContext, T> query)
    {
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>());
    }

    public async Task SetSetting(string key, string value)
    {
        using var scope = Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISettingsService>().SetAsync(key, value);
    }

    public async Task<string?> Setting(string key)
    {
        using var scope = Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ISettingsService>().GetAsync(key);
    }

    /// <summary>Waits (up to 5 s) for what a view model does unawaited, then asserts it holds.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    public void Dispose()
    {
        Services.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
