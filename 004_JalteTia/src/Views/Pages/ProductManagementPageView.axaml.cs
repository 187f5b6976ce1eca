using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Views.Pages;

/// <summary>
/// UserControl for the View.
/// </summary>
public partial class ProductManagementPageView : UserControl
{
	public ProductManagementPageView()
	{
		// Loads the AXAML layout; named controls stay unset until this runs.
		InitializeComponent();
	}
}
