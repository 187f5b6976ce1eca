using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;

namespace JalteTia.Application.Products.Commands;

/// <summary>
/// Kreira novi artikal u sistemu.
/// </summary>
/// <param name="Name">Puni naziv artikla.</param>
/// <param name="Barcode">Opcionalni barkod artikla.</param>
/// <param name="Plu">Opcionalni PLU kod artikla.</param>
/// <param name="UnitPrice">Maloprodajna cijena artikla.</param>
/// <param name="TaxLabel">Poreska oznaka artikla.</param>
/// <param name="Unit">Jedinica mjere artikla.</param>
/// <param name="CategoryId">Opcionalni identifikator kategorije proizvoda.</param>
/// <param name="StockTracked">Da li se prati stanje zaliha za ovaj artikal.</param>
/// <param name="MinStockLevel">Minimalna količina na zalihi.</param>
/// <param name="PreparationStation">Stanica za pripremu artikla.</param>
public record CreateProductCommand(
    string Name,
    string? Barcode,
    string? Plu,
    decimal UnitPrice,
    string TaxLabel,
    string Unit,
    int? CategoryId,
    bool StockTracked,
    decimal MinStockLevel,
    string? PreparationStation
) : IRequest<CreateProductResponse>;

/// <summary>
/// Odgovor koji sadrži identifikator novoj kreiranog artikla.
/// </summary>
/// <param name="ProductId">Jedinstveni identifikator nove kreiranog artikla.</param>
/// <param name="Name">Naziv artikla.</param>
public record CreateProductResponse(int ProductId, string Name);

/// <summary>
/// Obrađuje zahtjev za kreiranje novog artikla.
/// </summary>
/// <param name="dbContext">Kontekst baze podataka.</param>
/// <param name="auditLogger">Servis za bilježenje audit događaja.</param>
public class CreateProductHandler(IJalteTiaDbContext dbContext, IAuditLogger auditLogger) : IRequestHandler<CreateProductCommand, CreateProductResponse>
{
/// <inheritdoc />
public async Task<CreateProductResponse> Handle(CreateProductCommand command, CancellationToken cancellationToken)
{
// Blank or whitespace-only barcode and PLU are stored as null, not as empty strings, and whatever
// remains is trimmed. The tax label is trimmed and upper-cased with the invariant culture, so " a
// " becomes "A". The price is rounded to two decimals with decimal.Round's default banker's
// rounding: 1.005 becomes 1.00 and 1.015 becomes 1.02. Name and TaxLabel are trimmed with no null
// check, so a null value throws here.
var product = new Product
{
Name = command.Name.Trim(),
Barcode = string.IsNullOrWhiteSpace(command.Barcode) ? null : command.Barcode.Trim(),
Plu = string.IsNullOrWhiteSpace(command.Plu) ? null : command.Plu.Trim(),
UnitPrice = decimal.Round(command.UnitPrice, 2),
TaxLabel = command.TaxLabel.Trim().ToUpperInvariant(),
Unit = command.Unit,
CategoryId = command.CategoryId,
StockTracked = command.StockTracked,
MinStockLevel = command.MinStockLevel,
PreparationStation = command.PreparationStation,
IsActive = true,
CreatedAt = DateTime.UtcNow
};

// The product is only tracked here. Nothing is written to the database until the next line.
dbContext.Products.Add(product);
await dbContext.SaveChangesAsync(cancellationToken);

// This runs only after SaveChangesAsync, because product.Id holds the generated key only once the
// row is saved. The audit entry is written after the save, so if it fails, the product already
// exists.
await auditLogger.LogAsync(
0,
"ProductCreated",
nameof(Product),
product.Id.ToString(),
null,
new { product.Name, product.UnitPrice, product.TaxLabel, product.Barcode, product.CategoryId },
null);

return new CreateProductResponse(product.Id, product.Name);
}
}
