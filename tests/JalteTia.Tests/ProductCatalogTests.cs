using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalteTia.Application.Common.Interfaces;
using JalteTia.Application.Common.Models;
using JalteTia.Application.Products.Commands;
using JalteTia.Application.Products.Queries;
using JalteTia.Application.Promotions;
using JalteTia.Infrastructure.Persistence;
using JalteTia.ViewModels.Pages;
using JalteTia.Views.Pages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalteTia.Tests;

/// <summary>Products, categories and promotions through their page view models.</summary>
public class ProductCatalogTests
{
    /// <summary>A products page whose tax labels come from the SDC stand-in (A, B, F).</summary>
    private static async Task<ProductManagementPageViewModel> ProductsPage(TestHost host)
    {
        await host.PointAtStandIns();
        await host.Services.GetRequiredService<ISdcStatusMonitor>().RefreshAsync();
        var vm = new ProductManagementPageViewModel(host.Services, 1);
        await vm.Loading;
        return vm;
    }

    private static async Task AddCategory(ProductManagementPageViewModel vm, string name, int? parentId = null)
    {
        vm.AddCategoryCommand.Execute(null);
        vm.CategoryName = name;
        vm.CategoryParentId = parentId;
        await vm.SaveCategoryCommand.ExecuteAsync(null);
    }

    private static async Task AddProduct(ProductManagementPageViewModel vm, string name, string price, string label, int? categoryId = null)
    {
        await vm.AddProductCommand.ExecuteAsync(null);
        vm.ProductName = name;
        vm.ProductPrice = price;
        vm.ProductCategoryId = categoryId;
        foreach (var t in vm.TaxLabels)
            t.IsSelected = t.Label == label;
        await vm.SaveProductCommand.ExecuteAsync(null);
    }

    [Fact]
    public async Task Product_and_category_are_created_edited_archived_and_restored()
    {
        using var host = new TestHost();
        var vm = await ProductsPage(host);
        Assert.True(vm.CanEditCatalog);

        await AddCategory(vm, "Drinks");
        await AddCategory(vm, "Soft", vm.Categories.Single(c => c.Name == "Drinks").Id);
        vm.ShowEditCategoryCommand.Execute(vm.Categories.Single(c => c.Name == "Soft"));
        vm.CategoryName = "Soft drinks";
        await vm.SaveCategoryCommand.ExecuteAsync(null);
        var soft = vm.Categories.Single(c => c.Name == "Soft drinks");
        Assert.Equal(1, soft.Depth);

        await AddProduct(vm, "Cola", "2.50", "A", soft.Id);
        Assert.Null(vm.ProductFormError);
        var cola = Assert.Single(vm.Products);
        Assert.Equal(("Soft drinks", "A", 2.50m), (cola.CategoryName, cola.TaxLabel, cola.UnitPrice));

        await vm.ShowEditProductCommand.ExecuteAsync(cola);
        Assert.Equal("Cola", vm.ProductName);
        Assert.Equal(["A", "B", "F"], vm.TaxLabels.Select(t => t.Label));
        Assert.True(vm.TaxLabels.Single(t => t.Label == "A").IsSelected);
        vm.ProductPrice = "3.10";
        await vm.SaveProductCommand.ExecuteAsync(null);
        Assert.Equal(3.10m, Assert.Single(vm.Products).UnitPrice);

        await vm.ArchiveProductCommand.ExecuteAsync(vm.Products.Single());
        await vm.ArchiveCategoryCommand.ExecuteAsync(soft);
        Assert.Empty(vm.Products);
        Assert.DoesNotContain(vm.Categories, c => c.Id == soft.Id);

        vm.ShowArchived = true;
        await vm.Loading;
        Assert.False(Assert.Single(vm.Products).IsActive);
        await vm.RestoreProductCommand.ExecuteAsync(vm.Products.Single());
        await vm.RestoreCategoryCommand.ExecuteAsync(vm.Categories.Single(c => c.Id == soft.Id));
        Assert.True(vm.Products.Single().IsActive);
        Assert.True(vm.Categories.Single(c => c.Id == soft.Id).IsActive);
    }

    [AvaloniaFact]
    public async Task Products_page_shows_its_rows_and_edits_through_the_row_templates()
    {
        using var host = new TestHost();
        var vm = await ProductsPage(host);
        await AddCategory(vm, "Drinks");
        var view = new ProductManagementPageView { DataContext = vm };
        var window = new Window { Content = view, Width = 1600, Height = 1000 };
        window.Show();
        try
        {
            // The category is chosen in the editor's picker; saving and archiving rebuild its items.
            await vm.AddProductCommand.ExecuteAsync(null);
            (vm.ProductName, vm.ProductPrice) = ("Cola", "2.50");
            vm.TaxLabels.Single(t => t.Label == "B").IsSelected = true;
            Dispatcher.UIThread.RunJobs();
            var picker = view.GetVisualDescendants().OfType<ComboBox>().Single(c => c.ItemsSource == vm.CategoryOptions);
            picker.SelectedItem = vm.CategoryOptions.Single();
            await vm.SaveProductCommand.ExecuteAsync(null);
            await vm.ArchiveProductCommand.ExecuteAsync(vm.Products.Single());
            vm.ShowArchived = true;
            await vm.Loading;
            await vm.RestoreProductCommand.ExecuteAsync(vm.Products.Single());
            Dispatcher.UIThread.RunJobs();
            var texts = view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
            Assert.Contains("Cola", texts);
            Assert.Contains("Drinks", texts);

            // The product row's Edit and the category row's button reach the page's commands.
            var buttons = view.GetVisualDescendants().OfType<Button>().ToList();
            var edit = buttons.Single(b => b.DataContext is ProductDto && (string?)b.Content == "Edit");
            Assert.Same(vm.ShowEditProductCommand, edit.Command);
            var category = buttons.First(b => b.DataContext is CategoryTreeItem);
            Assert.Same(vm.SelectCategoryFilterCommand, category.Command);

            await vm.ShowEditProductCommand.ExecuteAsync((ProductDto)edit.CommandParameter!);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Drinks", Assert.IsType<CategoryTreeItem>(picker.SelectedItem).Name);
            var label = view.GetVisualDescendants().OfType<CheckBox>().Single(c => c.DataContext is TaxLabelCheckItem { Label: "B" });
            Assert.True(label.IsChecked);
        }
        finally
        {
            window.Close();
        }
    }

    [Fact]
    public async Task Product_with_an_empty_name_is_refused_with_the_validator_message()
    {
        using var host = new TestHost();
        var vm = await ProductsPage(host);

        await AddProduct(vm, "", "1.00", "A");

        Assert.Equal("Product name is required", vm.ProductFormError);
        Assert.True(vm.IsProductEditorOpen);
        Assert.Empty(vm.Products);
    }

    [Fact]
    public async Task Csv_export_then_import_round_trips_a_product()
    {
        using var host = new TestHost();
        var vm = await ProductsPage(host);
        await AddCategory(vm, "Drinks");
        await AddCategory(vm, "Soft", vm.Categories.Single().Id);
        await AddProduct(vm, "Cola, 0.5 l", "2.50", "B", vm.Categories.Single(c => c.Name == "Soft").Id);

        var csv = await vm.BuildExportCsvAsync();
        Assert.Contains("\"Cola, 0.5 l\",,,2.50,B,kom,Drinks,Soft", csv);

        // The file is edited (a new name) and imported back.
        var imported = await vm.ImportCsvTextAsync(csv.Replace("Cola, 0.5 l", "Cola, 1 l"));

        Assert.Equal(1, imported);
        Assert.Null(vm.ErrorMessage);
        var copy = vm.Products.Single(p => p.Name == "Cola, 1 l");
        var original = vm.Products.Single(p => p.Name == "Cola, 0.5 l");
        Assert.Equal(original with { Id = copy.Id, Name = copy.Name }, copy);
        Assert.Equal(2, vm.Categories.Count);
    }

    [Fact]
    public async Task Track_all_sets_every_product_tracked()
    {
        using var host = new TestHost();
        var vm = await ProductsPage(host);
        await AddProduct(vm, "Bread", "1.20", "A");
        await AddProduct(vm, "Milk", "0.99", "B");

        await vm.TrackAllStockCommand.ExecuteAsync(null);

        Assert.Equal(2, vm.Products.Count);
        Assert.All(vm.Products, p => Assert.True(p.StockTracked));
    }

    [Fact]
    public async Task Price_typed_with_a_decimal_comma_keeps_its_cents()
    {
        using var host = new TestHost();
        var vm = await ProductsPage(host);
        await AddProduct(vm, "Cheese", "99,50", "A");
        Assert.Equal(99.50m, Assert.Single(vm.Products).UnitPrice);
    }

    [Fact]
    public async Task Catalog_owned_by_the_back_office_is_read_only_on_both_pages()
    {
        using var host = new TestHost();
        await host.SetSetting("Sync.Enabled", "true");

        var products = new ProductManagementPageViewModel(host.Services, 1);
        var promotions = new PromotionManagementPageViewModel(host.Services, 1);
        await Task.WhenAll(products.Loading, promotions.Loading);

        Assert.True(products.IsCatalogReadOnly);
        Assert.False(products.AddProductCommand.CanExecute(null));
        Assert.False(products.ImportCsvCommand.CanExecute(null));
        Assert.True(products.ExportCsvCommand.CanExecute(null));
        Assert.True(promotions.IsCatalogReadOnly);
        Assert.False(promotions.ShowCreateFormCommand.CanExecute(null));
    }

    private static async Task<PromotionManagementPageViewModel> PromotionsPage(TestHost host)
    {
        var category = await host.Send(new CreateCategoryCommand("Drinks", null, 0));
        await host.Send(new CreateProductCommand("Cola", null, null, 2.50m, "A", "kom", category.Id, false, 0m, null));
        var vm = new PromotionManagementPageViewModel(host.Services, 1);
        await vm.Loading;
        return vm;
    }

    private static async Task FillForm(PromotionManagementPageViewModel vm, string name, int type, int fromDays, int toDays)
    {
        await vm.ShowCreateFormCommand.ExecuteAsync(null);
        vm.FormName = name;
        vm.SelectedTypeOption = PromotionManagementPageViewModel.AvailableTypes[type];
        vm.SelectedCategory = vm.Categories.FirstOrDefault();
        vm.SelectedProduct = vm.Products.FirstOrDefault();
        vm.FormValue = "10";
        vm.FormMinQuantity = "2";
        vm.FormFreeQuantity = "1";
        vm.FormValidFrom = DateTimeOffset.Now.Date.AddDays(fromDays);
        vm.FormValidTo = DateTimeOffset.Now.Date.AddDays(toDays);
    }

    private static async Task<string[]> Tab(PromotionManagementPageViewModel vm, string tab)
    {
        vm.SelectTabCommand.Execute(tab);
        await vm.Loading;
        return vm.Promotions.Select(p => p.Name).ToArray();
    }

    [Fact]
    public async Task Promotion_is_created_listed_by_its_dates_updated_and_deactivated()
    {
        using var host = new TestHost();
        var vm = await PromotionsPage(host);

        await FillForm(vm, "Drinks -10%", 0, 0, 7);            // category discount, running now
        await vm.SavePromotionCommand.ExecuteAsync(null);
        await FillForm(vm, "Cola 2+1", 2, 10, 20);             // buy X get Y, starts later
        await vm.SavePromotionCommand.ExecuteAsync(null);
        Assert.Null(vm.FormErrorMessage);

        Assert.Equal(["Drinks -10%"], await Tab(vm, "Active"));
        Assert.Empty(await Tab(vm, "Expired"));
        Assert.Equal(["Cola 2+1"], await Tab(vm, "Scheduled"));

        // Edited into the past, it keeps its quantities and moves to Expired.
        await vm.EditPromotionCommand.ExecuteAsync(vm.Promotions.Single());
        Assert.Equal(("2", "1"), (vm.FormMinQuantity, vm.FormFreeQuantity));
        vm.FormValidFrom = DateTimeOffset.Now.Date.AddDays(-20);
        vm.FormValidTo = DateTimeOffset.Now.Date.AddDays(-10);
        await vm.SavePromotionCommand.ExecuteAsync(null);
        Assert.Equal(["Cola 2+1"], await Tab(vm, "Expired"));

        // The running category promotion is what the sale screen's engine applies.
        using (var scope = host.Services.CreateScope())
        {
            var promotions = await scope.ServiceProvider.GetRequiredService<JalteTiaDbContext>()
                .Promotions.Include(p => p.Conditions).ToListAsync();
            var cart = new CartState { Items = [new CartItem { ProductId = vm.Products.Single().Id, CategoryId = vm.Categories.Single().Id, UnitPrice = 2.50m, Quantity = 4 }] };
            var applied = Assert.Single(new PromotionEngine().Evaluate(cart, promotions));
            Assert.Equal(1.00m, applied.DiscountAmount);
        }

        await Tab(vm, "Active");
        await vm.DeactivatePromotionCommand.ExecuteAsync(vm.Promotions.Single());
        Assert.Empty(vm.Promotions);
        Assert.Equal(2, (await Tab(vm, "All")).Length);
        Assert.False(vm.Promotions.Single(p => p.Name == "Drinks -10%").IsActive);
    }

    [Fact]
    public async Task Promotion_ending_before_it_starts_is_refused()
    {
        using var host = new TestHost();
        var vm = await PromotionsPage(host);

        await FillForm(vm, "Backwards", 0, 5, 1);
        await vm.SavePromotionCommand.ExecuteAsync(null);

        Assert.Equal("La fecha de fin debe ser posterior a la fecha de inicio", vm.FormErrorMessage);
        Assert.True(vm.IsFormVisible);
        Assert.Empty(await Tab(vm, "All"));
    }

    [Fact]
    public async Task Cart_discount_is_listed_and_applies_to_a_sale_cart_over_its_minimum_total()
    {
        using var host = new TestHost();
        var vm = await PromotionsPage(host);
        await FillForm(vm, "Big cart -10%", 3, 0, 7);
        vm.FormMinCartTotal = "5";
        await vm.SavePromotionCommand.ExecuteAsync(null);
        Assert.Equal(["Big cart -10%"], await Tab(vm, "Active"));
        Assert.Equal(["Big cart -10%"], await Tab(vm, "All"));

        var pos = new PosProductGridPageViewModel(host.Services, 1);
        await pos.Loaded;
        pos.SelectProductCommand.Execute(pos.Products.Single());
        Assert.Empty(pos.AppliedPromotions);
        pos.SelectProductCommand.Execute(pos.Products.Single());
        Assert.Equal(0.50m, Assert.Single(pos.AppliedPromotions).AppliedDiscountAmount);
    }
}
