using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using JalteTia.Application.Products.Queries;
using JalteTia.Application.Promotions.Commands;
using JalteTia.Application.Promotions.Queries;
using JalteTia.Application.Sync;
using JalteTia.Converters;
using JalteTia.Domain.Enums;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Promotions by tab (Active / Scheduled / Expired / All), with a create/edit form and
/// deactivation. Read-only while the back office owns the catalog.
/// </summary>
public partial class PromotionManagementPageViewModel : ObservableObject
{
    private static readonly PromotionType[] TypeOrder =
    {
        PromotionType.CategoryDiscount,
        PromotionType.ProductDiscount,
        PromotionType.NxM,
        PromotionType.GlobalDiscount,
        PromotionType.ItemExclusion,
    };

    /// <summary>The type labels of the form, the same the list shows (PromotionTypeConverter).</summary>
    public static IReadOnlyList<string> AvailableTypes { get; } = TypeOrder.Select(Label).ToArray();

    private static string Label(PromotionType type) =>
        (string)PromotionTypeConverter.Instance.Convert(type, typeof(string), null, CultureInfo.CurrentCulture)!;

    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private int? _editingId;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCatalogReadOnly))]
    [NotifyCanExecuteChangedFor(nameof(ShowCreateFormCommand), nameof(EditPromotionCommand),
        nameof(DeactivatePromotionCommand), nameof(SavePromotionCommand))]
    private bool _canWriteCatalog;

    public bool IsCatalogReadOnly => !CanWriteCatalog;

    [ObservableProperty] private string _selectedTab = "Active";
    [ObservableProperty] private string? _statusMessage;

    public ObservableCollection<PromotionDto> Promotions { get; } = new();

    // Form
    [ObservableProperty] private bool _isFormVisible;
    [ObservableProperty] private string _formName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedType), nameof(ShowBuyGetFields), nameof(ShowCategoryField),
        nameof(ShowProductField), nameof(ShowMinCartField), nameof(ValueLabel))]
    private string _selectedTypeOption = AvailableTypes[0];

    [ObservableProperty] private string _formValue = string.Empty;
    [ObservableProperty] private CategoryDto? _selectedCategory;
    [ObservableProperty] private ProductDto? _selectedProduct;
    [ObservableProperty] private string _formMinQuantity = string.Empty;
    [ObservableProperty] private string _formFreeQuantity = string.Empty;
    [ObservableProperty] private string _formMinCartTotal = string.Empty;
    [ObservableProperty] private DateTimeOffset? _formValidFrom;
    [ObservableProperty] private DateTimeOffset? _formValidTo;
    [ObservableProperty] private string? _formErrorMessage;

    public ObservableCollection<CategoryDto> Categories { get; } = new();
    public ObservableCollection<ProductDto> Products { get; } = new();

    public PromotionType SelectedType =>
        TypeOrder[Math.Max(0, Array.IndexOf(AvailableTypes.ToArray(), SelectedTypeOption))];

    public bool ShowBuyGetFields => SelectedType == PromotionType.NxM;
    public bool ShowCategoryField => SelectedType == PromotionType.CategoryDiscount;
    public bool ShowProductField => SelectedType is PromotionType.ProductDiscount or PromotionType.NxM or PromotionType.ItemExclusion;
    public bool ShowMinCartField => SelectedType == PromotionType.GlobalDiscount;
    public string ValueLabel => SelectedType == PromotionType.ItemExclusion ? "Max Unit Price" : "Discount (%)";

    /// <summary>The latest load; tests and callers await it after the constructor or a tab change.</summary>
    public Task Loading { get; private set; }

    public PromotionManagementPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        Loading = InitializeAsync();
    }

    private async Task InitializeAsync()
    {
        try
        {
            CanWriteCatalog = await _serviceProvider.GetRequiredService<ICatalogWritePolicy>().CanWriteCatalogAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
        await LoadAsync();
    }

    public async Task LoadAsync()
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var now = DateTime.Now;

            List<PromotionDto> list = SelectedTab switch
            {
                "Active" => await mediator.Send(new GetActivePromotionsQuery()),
                "Scheduled" => (await mediator.Send(new GetAllPromotionsQuery())).Where(p => p.ValidFrom > now).ToList(),
                "Expired" => (await mediator.Send(new GetAllPromotionsQuery(IncludeInactive: true))).Where(p => p.ValidTo < now).ToList(),
                _ => await mediator.Send(new GetAllPromotionsQuery(IncludeInactive: true)),
            };

            Promotions.Clear();
            foreach (var p in list)
                Promotions.Add(p);
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void SelectTab(string tab)
    {
        SelectedTab = tab;
        Loading = LoadAsync();
    }

    private async Task LoadPickersAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        Categories.Clear();
        foreach (var c in (await mediator.Send(new GetCategoriesQuery())).Where(c => c.IsActive))
            Categories.Add(c);

        Products.Clear();
        foreach (var p in await mediator.Send(new GetProductsQuery()))
            Products.Add(p);
    }

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private async Task ShowCreateForm()
    {
        _editingId = null;
        FormName = string.Empty;
        SelectedTypeOption = AvailableTypes[0];
        FormValue = string.Empty;
        FormMinQuantity = string.Empty;
        FormFreeQuantity = string.Empty;
        FormMinCartTotal = string.Empty;
        FormValidFrom = DateTimeOffset.Now.Date;
        FormValidTo = DateTimeOffset.Now.Date.AddDays(30);
        FormErrorMessage = null;
        await LoadPickersAsync();
        SelectedCategory = null;
        SelectedProduct = null;
        IsFormVisible = true;
    }

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private async Task EditPromotion(PromotionDto promotion)
    {
        await LoadPickersAsync();
        _editingId = promotion.Id;
        FormName = promotion.Name;
        SelectedTypeOption = Label(promotion.Type);
        FormValue = promotion.Value.ToString(CultureInfo.CurrentCulture);
        var condition = promotion.Conditions.FirstOrDefault();
        SelectedCategory = Categories.FirstOrDefault(c => ShowCategoryField && c.Id == condition?.TargetId);
        SelectedProduct = Products.FirstOrDefault(p => ShowProductField && p.Id == condition?.TargetId);
        FormMinQuantity = condition?.MinQuantity?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        FormFreeQuantity = condition?.FreeQuantity?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        FormMinCartTotal = condition?.MinCartTotal?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        FormValidFrom = promotion.ValidFrom.Date;
        FormValidTo = promotion.ValidTo.Date;
        FormErrorMessage = null;
        IsFormVisible = true;
    }

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private async Task DeactivatePromotion(PromotionDto promotion)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(new DeactivatePromotionCommand(promotion.Id));
            StatusMessage = $"Promotion \"{promotion.Name}\" switched off";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void CancelForm() => IsFormVisible = false;

    [RelayCommand(CanExecute = nameof(CanWriteCatalog))]
    private async Task SavePromotion()
    {
        FormErrorMessage = null;
        var type = SelectedType;

        // The condition the engine matches: a category, a product, or the cart total.
        PromotionConditionInput condition;
        if (ShowCategoryField)
        {
            if (SelectedCategory is null) { FormErrorMessage = "Choose a category"; return; }
            condition = new PromotionConditionInput(PromotionConditionType.CategoryIds, SelectedCategory.Id, null, null, null);
        }
        else if (ShowProductField)
        {
            if (SelectedProduct is null) { FormErrorMessage = "Choose a product"; return; }
            condition = new PromotionConditionInput(PromotionConditionType.ProductIds, SelectedProduct.Id,
                ShowBuyGetFields ? ParseInt(FormMinQuantity) : null, ShowBuyGetFields ? ParseInt(FormFreeQuantity) : null, null);
        }
        else
        {
            condition = new PromotionConditionInput(PromotionConditionType.ProductIds, null, null, null, NumberInput.ParseDecimal(FormMinCartTotal) ?? 0m);
        }

        // Buy X get Y has no value field: its free units are 100 % off (the update validator wants
        // a value above 0). The others go on as typed, an unreadable value as 0, which the
        // validator refuses.
        var value = ShowBuyGetFields ? 100m : NumberInput.ParseDecimal(FormValue) ?? 0m;
        var discountType = type switch
        {
            PromotionType.NxM => "free",
            PromotionType.ItemExclusion => nameof(DiscountType.FixedAmount),
            _ => nameof(DiscountType.Percentage),
        };
        // Dates are whole days: from the start of the first to the end of the last.
        var validFrom = (FormValidFrom ?? DateTimeOffset.Now).Date;
        var validTo = (FormValidTo ?? DateTimeOffset.Now).Date.AddDays(1).AddTicks(-1);
        var conditions = new List<PromotionConditionInput> { condition };

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            if (_editingId is int id)
            {
                var storedType = Enum.TryParse<DiscountType>(discountType, out var parsed) ? parsed : DiscountType.Percentage;
                await mediator.Send(new UpdatePromotionCommand(id, FormName, type, storedType, value, validFrom, validTo, conditions));
                StatusMessage = $"Promotion \"{FormName}\" updated";
            }
            else
            {
                await mediator.Send(new CreatePromotionCommand(FormName, type, discountType, value, validFrom, validTo, conditions));
                StatusMessage = $"Promotion \"{FormName}\" created";
            }

            IsFormVisible = false;
            await LoadAsync();
        }
        catch (FluentValidation.ValidationException vex)
        {
            FormErrorMessage = vex.Errors.FirstOrDefault()?.ErrorMessage ?? vex.Message;
        }
        catch (Exception ex)
        {
            FormErrorMessage = ex.Message;
        }
    }

    private static int? ParseInt(string? text) =>
        int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var value) ? value : null;
}
