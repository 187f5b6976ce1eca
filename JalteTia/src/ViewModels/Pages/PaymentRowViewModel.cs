using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Domain.Enums;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// A payment method the split-payment rows offer: the payment type with its icon and label.
/// </summary>
public record PaymentMethodOption(PaymentType Type, string Icon, string Label);

/// <summary>
/// One row of the payment overlay. The first row of a payment is fixed (not removable, no method
/// picker); added split rows pick their method from <see cref="Methods"/>.
/// </summary>
public partial class PaymentRowViewModel : ObservableObject
{
    /// <summary>The methods every row's picker lists (shared by all rows).</summary>
    public static IReadOnlyList<PaymentMethodOption> Methods { get; } =
    [
        new(PaymentType.Cash, "💵", "Cash"),
        new(PaymentType.Card, "💳", "Card"),
        new(PaymentType.Transfer, "🏦", "Transfer"),
        new(PaymentType.Prepaid, "🎟", "Voucher"),
    ];

    [ObservableProperty] private decimal? _amount;
    [ObservableProperty] private PaymentMethodOption _selectedMethod;
    /// <summary>Bank and reference (card slip, transfer) of the payment; the restaurant bill sends them.</summary>
    [ObservableProperty] private string? _bank;
    [ObservableProperty] private string? _reference;

    public PaymentRowViewModel(PaymentMethodOption method, decimal? amount, bool isRemovable)
    {
        _selectedMethod = method;
        _amount = amount;
        IsRemovable = isRemovable;
    }

    public bool IsRemovable { get; }

    public PaymentType Method => SelectedMethod.Type;

    partial void OnSelectedMethodChanged(PaymentMethodOption value) => OnPropertyChanged(nameof(Method));
}
