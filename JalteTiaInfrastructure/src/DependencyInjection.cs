/*
 * Registers the infrastructure services in the dependency-injection container and prepares the
 * local SQLite database location on the way. The database file lives in a per-user application
 * data folder that is created before any registration runs. Services that own a database context
 * or per-request work are registered as scoped, so each scope gets its own instance. Most other
 * services are singletons shared across the process. Two registrations map an interface onto an
 * already registered class so that both names resolve to the same object within their lifetime.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.IO;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Hotel.Catalog;
using JalteTia.Infrastructure.Hardware;
using JalteTia.Infrastructure.Hotel;
using JalteTia.Infrastructure.Persistence;
using JalteTia.Infrastructure.Printing;
using JalteTia.Infrastructure.Proforma;
using JalteTia.Infrastructure.Sdc;
using JalteTia.Infrastructure.Security;
using JalteTia.Infrastructure.Services;
using JalteTia.Infrastructure.Setup;
using JalteTia.Infrastructure.Sync;
using JalteTia.Application.Sync;
using JalteTia.Application.Setup.Bootstrap;

namespace JalteTia.Infrastructure;

public static class DependencyInjection
{
    /// <summary>
    /// Returns the same collection it was given, so the call can be chained with other registration
    /// calls at startup.
    /// </summary>
    public static IServiceCollection AddInfrastructureLayer(this IServiceCollection services)
    {
        // SpecialFolderOption.Create asks the runtime to create the base application data folder
        // if it does not exist yet, so the combined path has a real parent.
        var dataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            "JalteTia");

        // SQLite can create a missing database file but not a missing directory, so the folder
        // must exist before the context first opens the connection; the call does nothing if it
        // already exists.
        Directory.CreateDirectory(dataDir);

        var dbPath = Path.Combine(dataDir, "jaltetia.db");

        // Exposes the same path that goes into the connection string below, so any consumer of
        // DatabasePath sees the exact file the context opens.
        services.AddSingleton(new DatabasePath(dbPath));

        // Both the context and its options are scoped, so every scope gets its own context and
        // change tracker, and the context is disposed together with the scope.
        services.AddDbContext<JalteTiaDbContext>(
            options => options.UseSqlite($"Data Source={dbPath}"),
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        // The factory returns the concrete context already created in the current scope, so code
        // asking for the interface and code asking for the class share one instance and one set of
        // tracked changes; a separate type registration would create a second context.
        services.AddScoped<IJalteTiaDbContext>(provider =>
            provider.GetRequiredService<JalteTiaDbContext>());

        services.AddSingleton<IPinHasher, PinHasher>();
        services.AddScoped<ISettingsService, SettingsService>();
        services.AddScoped<ICountryProfileService, CountryProfileService>();
        services.AddSingleton<IFormattingService, FormattingService>();
        services.AddSingleton<IFactoryResetService, FactoryResetService>();
        services.AddScoped<ISdcClient, SdcHttpClient>();
        services.AddSingleton<ISdcProLicenseCache, SdcProLicenseCache>();
        services.AddSingleton<ISdcStatusMonitor, SdcStatusMonitor>();
        services.AddSingleton<ICsvProductParser, CsvProductParser>();
        services.AddSingleton<ICsvProductWriter, CsvProductWriter>();
        services.AddSingleton<ICartService, CartService>();
        // Registered by its concrete type with no interface, so it can only be resolved by asking
        // for the class itself.
        services.AddScoped<EscPosReceiptPrinter>();
        services.AddScoped<IWindowsDriverReceiptPrinter, WindowsReceiptPrinter>();
        services.AddScoped<IReceiptPrinter, ReceiptPrinterDispatcher>();
        services.AddSingleton<IPdfGenerator, PdfInvoiceGenerator>();
        services.AddScoped<IEmailService, EmailService>();
        services.AddScoped<IKitchenPrinter, KitchenPrinterService>();
        services.AddScoped<IProformaFooterComposer, RestaurantProformaFooterComposer>();
        services.AddScoped<IAuditLogger, AuditLogger>();

        services.AddScoped<IHotelCatalogSeeder, HotelCatalogSeeder>();

        services.AddSingleton<IBackupEncryption, BackupEncryptionService>();

        services.AddSingleton<IDatabaseMaintenance, DatabaseMaintenance>();

        // Registers IHttpClientFactory and its supporting services so that other classes can
        // obtain HttpClient instances from the container.
        services.AddHttpClient();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IFeatureGate, FeatureGate>();

        services.AddSingleton<ICashDrawer, CashDrawerService>();

        services.AddSingleton<SyncCertificateService>();
        // Same pattern as the context mapping above: the interface resolves to the one singleton
        // registered on the previous line instead of creating a second certificate service.
        services.AddSingleton<ISyncCertificateService>(sp => sp.GetRequiredService<SyncCertificateService>());
        services.AddSingleton<ISyncApiClient, SyncApiClient>();
        services.AddSingleton<ISyncStatusMonitor, SyncStatusMonitor>();
        services.AddSingleton<IDeviceBlockedNotifier, DeviceBlockedNotifier>();
        services.AddSingleton<IResyncCoordinator, ResyncCoordinator>();
        services.AddSingleton<ISyncHubClient, SyncHubClient>();
        // Registered by concrete type only, so callers resolve and start it through the class name
        // rather than an interface.
        services.AddSingleton<SyncBackgroundService>();
        services.AddSingleton<ICatalogSyncService, CatalogSyncService>();
        services.AddSingleton<ICatalogWritePolicy, CatalogWritePolicy>();
        services.AddSingleton<ICashierSyncService, CashierSyncService>();
        services.AddSingleton<ICashierWritePolicy, CashierWritePolicy>();
        services.AddSingleton<ICustomerSyncService, CustomerSyncService>();
        services.AddSingleton<ISupplierSyncService, SupplierSyncService>();
        services.AddSingleton<IOrgMetadataSyncService, OrgMetadataSyncService>();
        services.AddSingleton<IInvoiceSyncService, InvoiceSyncService>();
        services.AddSingleton<IStaySyncService, StaySyncService>();
        services.AddSingleton<StaySyncHandler>();
        services.AddSingleton<IShiftSyncService, ShiftSyncService>();
        services.AddSingleton<AuditBatchUploader>();

        services.AddSingleton<IStockSyncService, StockSyncService>();
        services.AddSingleton<StockBatchUploader>();
        services.AddSingleton<StockPullService>();
        services.AddSingleton<ISyncBackupService, SyncBackupService>();
        services.AddSingleton<HotelSyncHandler>();
        services.AddSingleton<RestaurantSyncHandler>();

        services.AddScoped<IRateResolver, RateResolver>();
        services.AddSingleton<AccommodationPostingService>();
        services.AddScoped<IHousekeepingPushService, HousekeepingPushService>();
        services.AddScoped<ITableStatusPushService, TableStatusPushService>();
        services.AddScoped<IStoreConfigBootstrapper, StoreConfigBootstrapper>();
        services.AddSingleton<IBootstrapProgressNotifier, BootstrapProgressNotifier>();
        services.AddSingleton<IAppDataPathProvider, AppDataPathProvider>();

        return services;
    }
}
