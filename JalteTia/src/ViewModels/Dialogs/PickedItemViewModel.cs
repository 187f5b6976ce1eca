using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>A product picked in the room-service dialog, with its quantity.</summary>
public partial class PickedItemViewModel : ObservableObject
{
    public int ProductId { get; }
    public string ProductName { get; }
    public decimal UnitPrice { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LineTotal))]
    private decimal _quantity = 1m;

    public decimal LineTotal => UnitPrice * Quantity;

    public PickedItemViewModel(int productId, string productName, decimal unitPrice)
    {
        ProductId = productId;
        ProductName = productName;
        UnitPrice = unitPrice;
    }
}
