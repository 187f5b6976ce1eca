/*
 * Validates a product-creation command before it is handled. Fixed rules check name, price, tax
 * label and unit, while barcode and PLU are checked for uniqueness against the injected context's
 * Products set. Because those two rules are async, the validator must be run asynchronously.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace JalteTia.Application.Products.Commands;

public partial class CreateProductValidator : AbstractValidator<CreateProductCommand>
{
    public CreateProductValidator(IJalteTiaDbContext dbContext)
    {
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("Product name is required")
            .MinimumLength(1).WithMessage("Product name is required")
            .MaximumLength(2048).WithMessage("Name cannot exceed 50 characters");

        RuleFor(x => x.UnitPrice)
            .GreaterThan(0m).WithMessage("Price must be greater than 0")
            .LessThanOrEqualTo(999999999999.99m).WithMessage("Price cannot exceed 99999.99")
            .Must(IsValidUnitPrice).WithMessage("Price is not valid");

        // A label like "a" passes the format predicate but fails the exact, case-sensitive A/B
        // comparison, and since that comparison does not trim, " A" is rejected too.
        RuleFor(x => x.TaxLabel)
            .NotEmpty().WithMessage("Tax label is required")
            .Must(IsValidTaxLabelFormat).WithMessage("Tax label is not valid")
            .Must(label => label == "A" || label == "B")
            .WithMessage("Tax label must be 'A' or 'B'");

        RuleFor(x => x.Unit)
            .NotEmpty().WithMessage("Unit is required");

        RuleFor(x => x.Barcode)
            .Must(IsValidBarcodeFormat).WithMessage("Barcode is not valid")
            .MustAsync(async (barcode, ct) =>
            {
                // Blank barcodes are optional and skip the lookup, while others are trimmed first,
                // so " 123 " collides with a stored "123".
                if (string.IsNullOrWhiteSpace(barcode)) return true;
                var existing = await dbContext.Products.AnyAsync(p => p.Barcode == barcode.Trim(), ct);
                return !existing;
            })
            .WithMessage("A product with this barcode already exists");

        // PLU has no format rule, only the same blank-skip and trimmed uniqueness check as the
        // barcode.
        RuleFor(x => x.Plu)
            .MustAsync(async (plu, ct) =>
            {
                if (string.IsNullOrWhiteSpace(plu)) return true;
                var existing = await dbContext.Products.AnyAsync(p => p.Plu == plu.Trim(), ct);
                return !existing;
            })
            .WithMessage("A product with this PLU already exists");
    }

    // Format predicates: the fixed rules above still decide range and the allowed labels.
    private static bool IsValidUnitPrice(decimal price) => price > 0m && price <= 999999999999.99m;

    private static bool IsValidTaxLabelFormat(string? label) =>
        !string.IsNullOrWhiteSpace(label) && label.Trim().Length == 1 && char.IsLetter(label.Trim()[0]);

    /// <summary>
    /// Null or blank passes, so a missing barcode is allowed; otherwise every trimmed character
    /// must be a letter or digit, so "12-34" fails.
    /// </summary>
    private static bool IsValidBarcodeFormat(string? barcode) =>
        string.IsNullOrWhiteSpace(barcode) || barcode.Trim().All(char.IsLetterOrDigit);
}
