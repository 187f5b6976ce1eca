using MediatR;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Products.Commands;

/// <summary>
/// Wraps a single audited value, e.g. a price before or after an edit.
/// </summary>
public record PriceHolder<T>(T Value);

/// <summary>
/// Loads the tracked product, overwrites every editable field from the command, saves once, then
/// writes audit entries based on values read before the edit.
/// </summary>
public class UpdateProductHandler : IRequestHandler<UpdateProductCommand> {
    private readonly IJalteTiaDbContext _dbContext;
    private readonly IAuditLogger _auditLogger;

    public UpdateProductHandler(IJalteTiaDbContext dbContext, IAuditLogger auditLogger) 
    {
        _dbContext = dbContext;
        _auditLogger = auditLogger;
    }

    public async Task Handle(UpdateProductCommand command, CancellationToken cancellationToken) 
    {
        // Obtenemos la entidad real que Entity Framework está rastreando
        var product = await _dbContext.Products.FirstAsync(p => p.Id == command.Id, cancellationToken);

        // Almacenamos los valores antes de editarlos para detectar cambios después
        var previousPrice = product.UnitPrice;
        // Captured before the assignments below, because afterwards IsActive holds the command
        // value and the deactivation check could no longer see the prior state.
        var wasActive = product.IsActive;

        // Asignamos todos los campos en memoria
        product.Name = command.Name.Trim();
        // Blank or whitespace codes become null, so products without a code share null rather than
        // an empty string, and the uniqueness checks in the validator skip them.
        product.Barcode = string.IsNullOrWhiteSpace(command.Barcode) ? null : command.Barcode.Trim();
        product.Plu = string.IsNullOrWhiteSpace(command.Plu) ? null : command.Plu.Trim();
        // Stored price is rounded to two decimals, but the audit check compares against the
        // unrounded command price, so 10.004 over a stored 10.00 logs a change although the saved
        // value is unchanged.
        product.UnitPrice = decimal.Round(command.UnitPrice, 2);
        product.TaxLabel = command.TaxLabel.Trim().ToUpperInvariant();
        product.Unit = command.Unit;
        product.CategoryId = command.CategoryId;
        product.StockTracked = command.StockTracked;
        product.MinStockLevel = command.MinStockLevel;
        product.PreparationStation = command.PreparationStation;
        product.IsActive = command.IsActive;

        // Guardamos los cambios físicamente en la base de datos
        await _dbContext.SaveChangesAsync(cancellationToken);

        // 📜 Registro de transparencia si hubo una modificación del precio
        if (previousPrice != command.UnitPrice) 
        {
            // Runs only after SaveChangesAsync succeeds, so a failed save throws first and never
            // writes a price entry; the entry is not part of the same save.
            await _auditLogger.LogAsync(
                cashierId: 0,
                eventType: "Edición de Precio de Producto",
                entityType: "Product",
                entityId: product.Id.ToString(),
                oldValue: new PriceHolder<decimal>(previousPrice),
                newValue: new PriceHolder<decimal>(command.UnitPrice),
                details: $"{product.Name} de {previousPrice} a {command.UnitPrice}"
            );
        }

        // 📜 Registro de auditoría si alguien desactivó el insumo
        if (wasActive && !command.IsActive) 
        {
            // Fires only on an active-to-inactive transition; reactivating a product or saving an
            // already inactive one writes no entry.
            await _auditLogger.LogAsync(
                cashierId: 0,
                eventType: "Desactivación de Insumo/Producto",
                entityType: "Product",
                entityId: product.Id.ToString(),
                oldValue: null,
                newValue: null,
                details: product.Name
            );
        }
    }
}
