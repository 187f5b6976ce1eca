using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Products.Commands;
using JalteTia.Application.Products.Queries;
using JalteTia.Application.Sdc.Queries;
using JalteTia.Application.Sync;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Products and categories: list, filter, edit, archive/restore, CSV template/import/export and
/// bulk stock tracking. Read-only while the back office owns the catalog.
/// </summary>
public partial class ProductManagementPageViewModel : ObservableObject
{
    private const string NoStation = "None";

    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private Dictionary<int, CategoryDto> _categoryDtos = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCatalogReadOnly))]
    [NotifyCanExecuteChangedFor(nameof(DownloadCsvTemplateCommand), nameof(ImportCsvCommand), nameof(AddProductCommand),
        nameof(AddCategoryCommand), nameof(TrackAllStockCommand), nameof(UntrackAllStockCommand), nameof(SaveProductCommand),
        nameof(SaveCategoryCommand), nameof(ShowEditProductCommand), nameof(ArchiveProductCommand), nameof(RestoreProductCommand),
        nameof(ShowEditCategoryCommand), nameof(ArchiveCategoryCommand), nameof(RestoreCategoryCommand))]
    private bool _canEditCatalog;

    public bool IsCatalogReadOnly => !CanEditCatalog;

    [ObservableProperty] private bool _isInventoryEnabled;
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private bool _showArchived;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private CategoryTreeItem? _selectedCategory;

    public ObservableCollection<CategoryTreeItem> Categories { get; } = new();
    public ObservableCollection<ProductDto> Products { get; } = new();

    // Product editor
    [ObservableProperty] private bool _isProductEditorOpen;
    [ObservableProperty] private ProductDto? _editingProduct;
    [ObservableProperty] private string _productName = string.Empty;
    [ObservableProperty] private string _productBarcode = string.Empty;
    [ObservableProperty] private string _productPlu = string.Empty;
    [ObservableProperty] private string _productPrice = string.Empty;
    [ObservableProperty] private string? _selectedUnit;
    [ObservableProperty] private int? _productCategoryId;
    [ObservableProperty] private string? _selectedPrepStation = NoStation;
    [ObservableProperty] private bool _productTrackStock;
    [ObservableProperty] private string _productMinStock = string.Empty;
    [ObservableProperty] private string? _productFormError;

    public ObservableCollection<string> Units { get; } = new() { "kom", "kg", "l", "m" };
    public ObservableCollection<TaxLabelCheckItem> TaxLabels { get; } = new();
    public ObservableCollection<CategoryTreeItem> CategoryOptions { get; } = new();
    public IReadOnlyList<string> PrepStations { get; } = new[] { NoStation, "Kitchen", "Bar" };

    // Category editor
    [ObservableProperty] private bool _isCategoryEditorOpen;
    [ObservableProperty] private CategoryTreeItem? _editingCategory;
    [ObservableProperty] private string _categoryName = string.Empty;
    [ObservableProperty] private int? _categoryParentId;

    public ObservableCollection<CategoryTreeItem> ParentCategoryOptions { get; } = new();

    /// <summary>
    /// The latest load; tests and callers await it after the constructor or a filter change.
    /// </summary>
    public Task Loading { get; private set; }

    public ProductManagementPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        Loading = InitializeAsync();
    }

    private async Task InitializeAsync()
    {
        try
        {
            CanEditCatalog = await _serviceProvider.GetRequiredService<ICatalogWritePolicy>().CanWriteCatalogAsync();

            using var scope = _serviceProvider.CreateScope();
            var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
            IsInventoryEnabled = await settings.GetAsync(SettingKeys.InventoryEnabled, "false") == "true";
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }

        await LoadAsync();
    }

    public async Task LoadAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            var categories = await mediator.Send(new GetCategoriesQuery());
            _categoryDtos = categories.ToDictionary(c => c.Id);
            var tree = BuildTree(categories);

            Categories.Clear();
            foreach (var item in tree.Where(c => ShowArchived || c.IsActive))
                Categories.Add(item);

            CategoryOptions.Clear();
            foreach (var item in tree.Where(c => c.IsActive))
                CategoryOptions.Add(item);

            var products = await mediator.Send(new GetProductsQuery(
                SelectedCategory?.Id,
                string.IsNullOrWhiteSpace(SearchText) ? null : SearchText,
                OnlyActive: !ShowArchived));

            Products.Clear();
            foreach (var p in products)
                Products.Add(p);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Depth-first order: each category follows its parent; a category whose parent is missing is
    /// listed as a root.
    /// </summary>
    private static List<CategoryTreeItem> BuildTree(List<CategoryDto> categories)
    {
        var ids = categories.Select(c => c.Id).ToHashSet();
        var byParent = categories.ToLookup(c => c.ParentId is int p && ids.Contains(p) ? p : (int?)null);
        var result = new List<CategoryTreeItem>();
        var visited = new HashSet<int>();

        void Add(int? parentId, int depth)
        {
            foreach (var c in byParent[parentId])
            {
                if (!visited.Add(c.Id)) continue;
                result.Add(new CategoryTreeItem(c.Id, c.Name, c.ParentId, c.ProductCount, depth, c.IsActive));
                Add(c.Id, depth + 1);
            }
        }

        Add(null, 0);
        return result;
    }

    private void Reload() => Loading = LoadAsync();

    partial void OnSearchTextChanged(string value) => Reload();
    partial void OnShowArchivedChanged(bool value) => Reload();

    [RelayCommand]
    private void SelectCategoryFilter(CategoryTreeItem category)
    {
        SelectedCategory = category;
        Reload();
    }

    [RelayCommand]
    private void ShowAllProducts()
    {
        SelectedCategory = null;
        Reload();
    }

    // ── Product editor ─────────────────────────────────────────

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private async Task AddProduct()
    {
        EditingProduct = null;
        ProductName = string.Empty;
        ProductBarcode = string.Empty;
        ProductPlu = string.Empty;
        ProductPrice = string.Empty;
        SelectedUnit = Units[0];
        // Cleared first: after its items are rebuilt a picker keeps its old value unselected, and
        // setting the same id again would not select it.
        ProductCategoryId = null;
        ProductCategoryId = SelectedCategory?.Id;
        SelectedPrepStation = NoStation;
        ProductTrackStock = false;
        ProductMinStock = string.Empty;
        ProductFormError = null;
        await LoadTaxLabelsAsync(string.Empty);
        IsProductEditorOpen = true;
    }

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private async Task ShowEditProduct(ProductDto product)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var fresh = await mediator.Send(new GetProductByIdQuery(product.Id)) ?? product;

            EditingProduct = fresh;
            ProductName = fresh.Name;
            ProductBarcode = fresh.Barcode ?? string.Empty;
            ProductPlu = fresh.Plu ?? string.Empty;
            ProductPrice = fresh.UnitPrice.ToString("0.00", CultureInfo.CurrentCulture);
            if (!Units.Contains(fresh.Unit))
                Units.Add(fresh.Unit);
            SelectedUnit = fresh.Unit;
            ProductCategoryId = null;
            ProductCategoryId = fresh.CategoryId;
            SelectedPrepStation = fresh.PreparationStation ?? NoStation;
            ProductTrackStock = fresh.StockTracked;
            ProductMinStock = fresh.MinStockLevel?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            ProductFormError = null;
            await LoadTaxLabelsAsync(fresh.TaxLabel);
            IsProductEditorOpen = true;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// One item per label the fiscal device reports; labels the product carries that the device
    /// does not report are kept as items too, so editing never drops them.
    /// </summary>
    private async Task LoadTaxLabelsAsync(string selectedLabels)
    {
        TaxLabels.Clear();
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var status = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetSdcStatusQuery());
            foreach (var t in status.TaxLabels)
                TaxLabels.Add(new TaxLabelCheckItem(t.Label, t.Name, t.Rate, selectedLabels.Contains(t.Label, StringComparison.Ordinal)));
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }

        foreach (var label in selectedLabels.Select(c => c.ToString()).Where(l => TaxLabels.All(t => t.Label != l)))
            TaxLabels.Add(new TaxLabelCheckItem(label, string.Empty, 0m, true));
    }

    [RelayCommand]
    private void CancelProductEdit() => IsProductEditorOpen = false;

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private async Task SaveProduct()
    {
        ProductFormError = null;
        // An unreadable price goes on as 0, which the validator refuses with its own message.
        var price = NumberInput.ParseDecimal(ProductPrice) ?? 0m;
        var minStock = ProductTrackStock ? NumberInput.ParseDecimal(ProductMinStock) : null;
        var taxLabel = string.Concat(TaxLabels.Where(t => t.IsSelected).Select(t => t.Label));
        var station = SelectedPrepStation == NoStation ? null : SelectedPrepStation;

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            if (EditingProduct is null)
            {
                await mediator.Send(new CreateProductCommand(ProductName, ProductBarcode, ProductPlu, price, taxLabel,
                    SelectedUnit ?? string.Empty, ProductCategoryId, ProductTrackStock, minStock ?? 0m, station));
                StatusMessage = $"Product \"{ProductName.Trim()}\" created";
            }
            else
            {
                await mediator.Send(new UpdateProductCommand(EditingProduct.Id, ProductName, ProductBarcode, ProductPlu, price,
                    taxLabel, SelectedUnit ?? string.Empty, ProductCategoryId, ProductTrackStock, minStock, station,
                    EditingProduct.IsActive));
                StatusMessage = $"Product \"{ProductName.Trim()}\" updated";
            }

            IsProductEditorOpen = false;
            await LoadAsync();
        }
        catch (FluentValidation.ValidationException vex)
        {
            ProductFormError = vex.Errors.FirstOrDefault()?.ErrorMessage ?? vex.Message;
        }
        catch (Exception ex)
        {
            ProductFormError = ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private Task ArchiveProduct(ProductDto product) => SetProductActiveAsync(product, false);

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private Task RestoreProduct(ProductDto product) => SetProductActiveAsync(product, true);

    private async Task SetProductActiveAsync(ProductDto p, bool isActive)
    {
        ErrorMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new UpdateProductCommand(p.Id, p.Name, p.Barcode, p.Plu, p.UnitPrice, p.TaxLabel, p.Unit,
                p.CategoryId, p.StockTracked, p.MinStockLevel, p.PreparationStation, isActive));
            StatusMessage = isActive ? $"Product \"{p.Name}\" restored" : $"Product \"{p.Name}\" archived";
            await LoadAsync();
        }
        catch (FluentValidation.ValidationException vex)
        {
            ErrorMessage = vex.Errors.FirstOrDefault()?.ErrorMessage ?? vex.Message;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    // ── Category editor ────────────────────────────────────────

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private void AddCategory()
    {
        EditingCategory = null;
        CategoryName = string.Empty;
        CategoryParentId = null;
        CategoryParentId = SelectedCategory?.Id;
        FillParentOptions(null);
        IsCategoryEditorOpen = true;
    }

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private void ShowEditCategory(CategoryTreeItem category)
    {
        EditingCategory = category;
        CategoryName = category.Name;
        FillParentOptions(category.Id);
        CategoryParentId = null;
        CategoryParentId = category.ParentId;
        IsCategoryEditorOpen = true;
    }

    /// <summary>
    /// Active categories, leaving out the edited one and everything under it, so a category can't
    /// become its own ancestor.
    /// </summary>
    private void FillParentOptions(int? editedId)
    {
        ParentCategoryOptions.Clear();
        var skip = new HashSet<int>();
        foreach (var c in CategoryOptions)
        {
            if (c.Id == editedId || (c.ParentId is int p && skip.Contains(p)))
            {
                skip.Add(c.Id);
                continue;
            }
            ParentCategoryOptions.Add(c);
        }
    }

    [RelayCommand]
    private void CancelCategoryEdit() => IsCategoryEditorOpen = false;

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private async Task SaveCategory()
    {
        ErrorMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            if (EditingCategory is null)
            {
                await mediator.Send(new CreateCategoryCommand(CategoryName, CategoryParentId, 0));
                StatusMessage = $"Category \"{CategoryName.Trim()}\" created";
            }
            else
            {
                await mediator.Send(new UpdateCategoryCommand(EditingCategory.Id, CategoryName, CategoryParentId,
                    SortOrderOf(EditingCategory.Id), EditingCategory.IsActive));
                StatusMessage = $"Category \"{CategoryName.Trim()}\" updated";
            }

            IsCategoryEditorOpen = false;
            await LoadAsync();
        }
        catch (FluentValidation.ValidationException vex)
        {
            // The category editor has no error line of its own; the page shows it.
            ErrorMessage = vex.Errors.FirstOrDefault()?.ErrorMessage ?? vex.Message;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private Task ArchiveCategory(CategoryTreeItem category) => SetCategoryActiveAsync(category, false);

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private Task RestoreCategory(CategoryTreeItem category) => SetCategoryActiveAsync(category, true);

    private async Task SetCategoryActiveAsync(CategoryTreeItem c, bool isActive)
    {
        ErrorMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new UpdateCategoryCommand(c.Id, c.Name, c.ParentId, SortOrderOf(c.Id), isActive));
            StatusMessage = isActive ? $"Category \"{c.Name}\" restored" : $"Category \"{c.Name}\" archived";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    private int SortOrderOf(int categoryId) =>
        _categoryDtos.TryGetValue(categoryId, out var dto) ? dto.SortOrder : 0;

    // ── Stock tracking ─────────────────────────────────────────

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private Task TrackAllStock() => SetAllStockTrackedAsync(true);

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private Task UntrackAllStock() => SetAllStockTrackedAsync(false);

    private async Task SetAllStockTrackedAsync(bool tracked)
    {
        ErrorMessage = null;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var result = await mediator.Send(new BulkSetStockTrackedCommand(tracked));
            StatusMessage = tracked
                ? $"Stock tracking turned on for {result.UpdatedCount} products"
                : $"Stock tracking turned off for {result.UpdatedCount} products";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    // ── CSV ────────────────────────────────────────────────────

    /// <summary>
    /// The header the writer uses (and the parser reads by position) plus one example row.
    /// </summary>
    public string BuildCsvTemplate() =>
        _serviceProvider.GetRequiredService<ICsvProductWriter>().Write(new[]
        {
            new CsvProductRow("Example product", "5901234123457", "101", "1.99", "A", "kom", "Drinks", "Soft drinks")
        });

    public async Task<string> BuildExportCsvAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var export = await mediator.Send(new ExportProductsCsvQuery());
        return export.CsvContent;
    }

    /// <summary>
    /// Creates one product per CSV row; categories named in the row are found by name (the
    /// subcategory under its category) or created. Rows the validator refuses are skipped and
    /// counted; the first refusal is shown.
    /// </summary>
    public async Task<int> ImportCsvTextAsync(string csv)
    {
        ErrorMessage = null;
        var rows = _serviceProvider.GetRequiredService<ICsvProductParser>().Parse(csv);
        var created = 0;
        var skipped = 0;
        string? firstError = null;

        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var categories = await mediator.Send(new GetCategoriesQuery());

        async Task<int?> FindOrCreateCategoryAsync(string name, int? parentId)
        {
            if (string.IsNullOrWhiteSpace(name)) return parentId;
            var existing = categories.FirstOrDefault(c => c.ParentId == parentId
                && string.Equals(c.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
            if (existing is not null) return existing.Id;
            var made = await mediator.Send(new CreateCategoryCommand(name, parentId, 0));
            categories.Add(new CategoryDto(made.Id, made.Name, parentId, 0, true, 0));
            return made.Id;
        }

        foreach (var (row, index) in rows.Select((r, i) => (r, i)))
        {
            try
            {
                var categoryId = await FindOrCreateCategoryAsync(row.CategoryName, null);
                if (!string.IsNullOrWhiteSpace(row.CategoryName))
                    categoryId = await FindOrCreateCategoryAsync(row.Subcategory, categoryId);

                decimal.TryParse(row.Price, NumberStyles.Number, CultureInfo.InvariantCulture, out var price);
                await mediator.Send(new CreateProductCommand(row.Name, row.Barcode, row.Plu, price, row.TaxLabel,
                    string.IsNullOrWhiteSpace(row.Unit) ? Units[0] : row.Unit, categoryId, false, 0m, null));
                created++;
            }
            catch (Exception ex)
            {
                skipped++;
                var message = ex is FluentValidation.ValidationException vex
                    ? vex.Errors.FirstOrDefault()?.ErrorMessage ?? vex.Message
                    : ex.Message;
                // Row numbers count the header as line 1.
                firstError ??= $"Line {index + 2} ({row.Name}): {message}";
            }
        }

        StatusMessage = $"Imported {created} products" + (skipped > 0 ? $", {skipped} rows skipped" : string.Empty);
        ErrorMessage = firstError;
        await LoadAsync();
        return created;
    }

    private static readonly FilePickerFileType CsvFileType = new("CSV") { Patterns = new[] { "*.csv" } };

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private Task DownloadCsvTemplate() => SaveCsvAsync("products-template.csv", () => Task.FromResult(BuildCsvTemplate()));

    [RelayCommand]
    private Task ExportCsv() => SaveCsvAsync($"products-{DateTime.Now:yyyyMMdd}.csv", BuildExportCsvAsync);

    private async Task SaveCsvAsync(string suggestedName, Func<Task<string>> content)
    {
        ErrorMessage = null;
        var provider = StoragePickerHelper.GetProvider();
        if (provider is null) return;

        try
        {
            var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Save CSV",
                SuggestedFileName = suggestedName,
                DefaultExtension = "csv",
                FileTypeChoices = new[] { CsvFileType }
            });
            if (file is null) return;

            var text = await content();
            await using var stream = await file.OpenWriteAsync();
            await using var writer = new System.IO.StreamWriter(stream, new UTF8Encoding(false));
            await writer.WriteAsync(text);
            StatusMessage = $"Saved {file.Name}";
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(CanEditCatalog))]
    private async Task ImportCsv()
    {
        ErrorMessage = null;
        var provider = StoragePickerHelper.GetProvider();
        if (provider is null) return;

        try
        {
            var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Import CSV",
                AllowMultiple = false,
                FileTypeFilter = new[] { CsvFileType }
            });
            if (files.Count == 0) return;

            await using var stream = await files[0].OpenReadAsync();
            using var reader = new System.IO.StreamReader(stream);
            await ImportCsvTextAsync(await reader.ReadToEndAsync());
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }
}
