/*
 * Loads active products and categories once through MediatR and keeps them in memory. Picking a
 * top category and then an optional sub-category filters which products are offered. Picked
 * products become rows whose quantities feed a running total, and SubmitAsync turns those rows
 * into folio lines. Loading starts in the constructor without being awaited, so every list stays
 * empty until it completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Hotel.Folio.Commands;
using JalteTia.Application.Products.Queries;
using JalteTia.ViewModels.Pages;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// Drives the "Add item" dialog for the room-service / post-to-folio flow.
///
/// On POST, the dialog builds the request the host needs to call
/// <see cref="PostRoomServiceToFolioCommand"/> and stores the response on
/// <see cref="PostedStayId"/> so the host can navigate to the POS with that
/// Stay pre-loaded.
/// </summary>
public partial class RoomServiceLineDialogViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _folioId;
    private readonly int _cashierId;
    private readonly int _shiftId;

    public RoomServiceLineDialogViewModel(IServiceProvider serviceProvider, int folioId, int cashierId, int shiftId)
    {
        _serviceProvider = serviceProvider;
        _folioId = folioId;
        _cashierId = cashierId;
        _shiftId = shiftId;
        // The task is discarded, so any load failure reaches the user only through ErrorMessage,
        // which InitializeAsync sets in its catch.
        _ = InitializeAsync();
    }

    /// <summary>The Stay id created on successful submit. Host reads this to know which Stay to redirect to in POS.</summary>
    public int? PostedStayId { get; private set; }

    /// <summary>
    /// These are in-memory copies; every filter and submit reads them and never queries again.
    /// </summary>
    private List<ProductDto> _allProducts = new();
    private List<CategoryDto> _allCategoryDtos = new();

    public ObservableCollection<ProductDto> AvailableProducts { get; } = new();
    public ObservableCollection<CategoryPickerViewModel> TopItemCategories { get; } = new();
    public ObservableCollection<CategoryPickerViewModel> SubItemCategories { get; } = new();
    public ObservableCollection<PickedItemViewModel> PickedItems { get; } = new();

    [ObservableProperty] private CategoryPickerViewModel? _selectedTopCategory;
    [ObservableProperty] private CategoryPickerViewModel? _selectedSubCategory;
    [ObservableProperty] private decimal _pickedItemsTotal;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isSubmitting;

    private async Task InitializeAsync()
    {
        try
        {
            // Each operation opens its own scope, so the mediator and whatever it resolves are
            // disposed when the operation ends.
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            var products = await mediator.Send(new GetProductsQuery(OnlyActive: true));
            var categories = await mediator.Send(new GetCategoriesQuery());

            // The bound collections and selection are changed inside a UI-thread dispatch because
            // the awaited queries may resume on another thread.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                _allProducts = products;
                // Inactive categories are dropped from the pickers, but products in them still
                // show under "All", which lists every loaded product.
                _allCategoryDtos = categories.Where(c => c.IsActive).ToList();

                TopItemCategories.Clear();
                SubItemCategories.Clear();

                // Id 0 is the "All" entry; the change handler and the filter both treat 0 as no
                // category restriction.
                TopItemCategories.Add(new CategoryPickerViewModel(0, "All"));
                foreach (var cat in _allCategoryDtos.Where(c => c.ParentId == null))
                    TopItemCategories.Add(new CategoryPickerViewModel(cat.Id, cat.Name));

                // Assigning a new instance raises OnSelectedTopCategoryChanged, which fills
                // AvailableProducts with the full product list.
                SelectedTopCategory = TopItemCategories[0];
            });
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void SelectTopCategory(CategoryPickerViewModel category) => SelectedTopCategory = category;

    [RelayCommand]
    private void SelectSubCategory(CategoryPickerViewModel category) => SelectedSubCategory = category;

    partial void OnSelectedTopCategoryChanged(CategoryPickerViewModel? value)
    {
        // Matching by reference marks only the exact picker instance that was chosen.
        foreach (var cat in TopItemCategories)
            cat.IsSelected = ReferenceEquals(cat, value);

        SubItemCategories.Clear();
        // If a sub-category was set, this assignment runs OnSelectedSubCategoryChanged, which
        // filters once before the call below filters again with the same result.
        SelectedSubCategory = null;

        // "All" has no children, so the sub-category list stays empty for it.
        if (value != null && value.Id != 0)
        {
            foreach (var sub in _allCategoryDtos.Where(c => c.ParentId == value.Id))
                SubItemCategories.Add(new CategoryPickerViewModel(sub.Id, sub.Name, sub.ParentId));
        }

        FilterProductsByCategory();
    }

    partial void OnSelectedSubCategoryChanged(CategoryPickerViewModel? value)
    {
        foreach (var cat in SubItemCategories)
            cat.IsSelected = ReferenceEquals(cat, value);

        FilterProductsByCategory();
    }

    /// <summary>
    /// A sub-category wins over the top category, and "All" or no selection shows everything. Top
    /// id 5 with children 7 and 9 shows products in 5, 7 or 9. Grandchildren and products with no
    /// category are left out.
    /// </summary>
    private void FilterProductsByCategory()
    {
        AvailableProducts.Clear();

        IEnumerable<ProductDto> filtered;
        if (SelectedSubCategory != null)
        {
            filtered = _allProducts.Where(p => p.CategoryId == SelectedSubCategory.Id);
        }
        else if (SelectedTopCategory == null || SelectedTopCategory.Id == 0)
        {
            filtered = _allProducts;
        }
        else
        {
            var categoryIds = new List<int> { SelectedTopCategory.Id };
            categoryIds.AddRange(_allCategoryDtos.Where(c => c.ParentId == SelectedTopCategory.Id).Select(c => c.Id));
            filtered = _allProducts.Where(p => p.CategoryId.HasValue && categoryIds.Contains(p.CategoryId.Value));
        }

        foreach (var p in filtered)
            AvailableProducts.Add(p);
    }

    [RelayCommand]
    private void PickProduct(ProductDto product)
    {
        // There is one row per product id; picking the same product again raises that row's
        // quantity instead of adding a second row.
        var existing = PickedItems.FirstOrDefault(p => p.ProductId == product.Id);
        if (existing != null)
        {
            existing.Quantity += 1;
        }
        else
        {
            PickedItems.Add(new PickedItemViewModel(product.Id, product.Name, product.UnitPrice));
        }
        RecalcPickedTotal();
    }

    [RelayCommand]
    private void RemovePickedItem(PickedItemViewModel item)
    {
        // Removal takes away one unit at a time, and the row is deleted only when its last unit
        // goes.
        if (item.Quantity > 1)
            item.Quantity -= 1;
        else
            PickedItems.Remove(item);
        RecalcPickedTotal();
    }

    private void RecalcPickedTotal()
    {
        // Two of 3.50 plus one of 4.00 gives 11.00.
        PickedItemsTotal = PickedItems.Sum(i => i.UnitPrice * i.Quantity);
    }

    /// <summary>
    /// Posts the currently-picked lines to the folio. Returns true if the
    /// dialog should close (success). Sets <see cref="PostedStayId"/> on
    /// success so the host can navigate to the POS with that Stay.
    /// </summary>
    public async Task<bool> SubmitAsync()
    {
        ErrorMessage = null;

        // This early return leaves IsSubmitting untouched and does not close the dialog.
        if (PickedItems.Count == 0)
        {
            ErrorMessage = "Pick at least one item.";
            return false;
        }

        IsSubmitting = true;
        try
        {
            var lines = new List<RoomServiceLine>();
            foreach (var picked in PickedItems)
            {
                var product = _allProducts.FirstOrDefault(p => p.Id == picked.ProductId);
                // The tax label comes from the cached product and falls back to "A" when the
                // product is not found or has no label.
                var taxLabel = product?.TaxLabel ?? "A";
                lines.Add(new RoomServiceLine(
                    ProductId: picked.ProductId,
                    Description: picked.ProductName,
                    UnitPrice: picked.UnitPrice,
                    Quantity: picked.Quantity,
                    TaxLabel: taxLabel));
            }

            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            var response = await mediator.Send(new PostRoomServiceToFolioCommand(
                FolioId: _folioId,
                Lines: lines,
                SourceOrderId: null,
                CashierId: _cashierId,
                ShiftId: _shiftId));

            // The id is set only on success, so after a failure it keeps whatever it held before.
            PostedStayId = response.StayId;
            return true;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            // The flag is cleared whether the post succeeds or throws.
            IsSubmitting = false;
        }
    }
}
