using Avalonia.Controls;
using Avalonia.Controls.Templates;
using JalteTia.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Views.Pages;

/// <summary>
/// UserControl for the View.
/// </summary>
public partial class ProductManagementPageView : UserControl
{
	public ProductManagementPageView()
	{
		// Loads the AXAML (the product and category row templates) first, then builds the page
		// (.2's InitializeComponent) that uses them.
		InitializeComponent(loadXaml: true);
		InitializeComponent();
	}

	// The row templates of the AXAML and the tax-label panel and card of the XAML builder (.4).
	private IDataTemplate CreateProductItemTemplate() => (IDataTemplate)Resources["ProductItemTemplate"]!;

	private IDataTemplate CreateCategoryItemTemplate() => (IDataTemplate)Resources["CategoryItemTemplate"]!;

	private static ITemplate<Panel?> CreateTaxLabelsPanelTemplate() =>
		new FuncTemplate<Panel?>(() => (Panel)ProductManagementPageXamlBuilder.BuildWrapPanelRoot(null!));

	private static IDataTemplate CreateTaxLabelItemTemplate() =>
		RowTemplate.Of<TaxLabelCheckItem>(ProductManagementPageXamlBuilder.BuildToggleCardBorder);
}
