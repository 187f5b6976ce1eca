/*
 * Declares, in the constructor, the rules an UpdateProductCommand must meet: a required name, a
 * bounded price, one of three tax labels, a unit, and a barcode and PLU that no other product
 * already uses. The uniqueness rules query the injected database context and skip the product
 * being updated by its Id. The static predicates at the end repeat format checks alongside the
 * fixed rules.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using JalteTia.Application.Common.Interfaces;

namespace JalteTia.Application.Products.Commands;

public partial class UpdateProductValidator : AbstractValidator<UpdateProductCommand> {
    public UpdateProductValidator(IJalteTiaDbContext dbContext) 
    {
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("El nombre del producto es obligatorio.")
            .MinimumLength(1).WithMessage("El nombre del producto es obligatorio.")
            .MaximumLength(2048).WithMessage("El nombre excede el límite de 2048 caracteres.");

        // The upper bound is inclusive, so 999999999999.99 passes, while 0 or a negative price
        // fails.
        RuleFor(x => x.UnitPrice)
            .GreaterThan(0).WithMessage("El precio unitario debe ser mayor a cero.")
            .LessThanOrEqualTo(999999999999.99m).WithMessage("El precio supera el límite máximo permitido.")
            .Must(MatchesPriceRange).WithMessage("El precio unitario no tiene un valor válido.");

        // Compares the raw value without trimming or changing case, so "a" or " A" fail here.
        RuleFor(x => x.TaxLabel)
            .NotEmpty().WithMessage("La etiqueta fiscal es obligatoria.")
            .Must(label => label == "A" || label == "F" || label == "B")
            .WithMessage("La etiqueta fiscal debe ser 'A', 'F' o 'B'.")
            .Must(MatchesTaxLabelFormat).WithMessage("La etiqueta fiscal no tiene un formato válido.");

        RuleFor(x => x.Unit)
            .NotEmpty().WithMessage("La unidad de medida es obligatoria.");

        // Valida el formato y la unicidad del código de barras si se proporcionó uno en el Update
        RuleFor(x => x.Barcode)
            .Must(MatchesBarcodeFormat).WithMessage("El código de barras no tiene un formato válido.")
            .MustAsync(async (command, barcode, ct) => {
                if (string.IsNullOrWhiteSpace(barcode)) return true;
                // The stored barcode is compared with the trimmed input, and excluding command.Id
                // lets a product keep its own barcode.
                return !await dbContext.Products.AnyAsync(p => p.Barcode == barcode.Trim() && p.Id != command.Id, ct);
            })
            .WithMessage("Este código de barras ya está asignado a otro producto activo.");

        // Valida la unicidad del PLU si se proporcionó uno en el Update
        RuleFor(x => x.Plu)
            .MustAsync(async (command, plu, ct) => {
                if (string.IsNullOrWhiteSpace(plu)) return true;
                // Same check as for the barcode: the trimmed PLU is matched against every other
                // product's Id.
                return !await dbContext.Products.AnyAsync(p => p.Plu == plu.Trim() && p.Id != command.Id, ct);
            })
            .WithMessage("Este PLU de pesada ya está asignado a otro producto. Utilizá un código único.");
    }

    // Format predicates: the fixed rules above still decide range and the allowed labels.
    private static bool MatchesPriceRange(decimal price) => price > 0m && price <= 999999999999.99m;

    /// <summary>
    /// Exactly one letter after trimming: "A" passes, "AB" and "1" fail.
    /// </summary>
    private static bool MatchesTaxLabelFormat(string? label) =>
        !string.IsNullOrWhiteSpace(label) && label.Trim().Length == 1 && char.IsLetter(label.Trim()[0]);

    /// <summary>
    /// Empty input passes, so the barcode stays optional; "123-45" fails because of the hyphen.
    /// </summary>
    private static bool MatchesBarcodeFormat(string? barcode) =>
        string.IsNullOrWhiteSpace(barcode) || barcode.Trim().All(char.IsLetterOrDigit);
}
