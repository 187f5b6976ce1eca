using FluentValidation;
using JalteTia.Application.Common.Behaviours;
using JalteTia.Application.Inventory;
using JalteTia.Application.Promotions;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Application;

public static class DependencyInjection
{
    /// <summary>
    /// Registers the application layer: every MediatR handler of this assembly, every FluentValidation
    /// validator, the validation pipeline step that runs them before each handler, and the
    /// application services.
    /// </summary>
    public static IServiceCollection AddApplicationLayer(this IServiceCollection services)
    {
        var assembly = typeof(DependencyInjection).Assembly;

        services.AddMediatR(cfg =>
        {
            cfg.RegisterServicesFromAssembly(assembly);
            cfg.AddOpenBehavior(typeof(ValidationBehaviour<,>));
        });
        services.AddValidatorsFromAssembly(assembly);

        services.AddScoped<IInventoryService, InventoryService>();
        services.AddScoped<IPromotionEngine, PromotionEngine>();

        return services;
    }
}
