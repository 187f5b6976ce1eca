/*
 * Sets up a page view: once its markup is loaded, six lists get item templates made from static
 * builder methods, and when the view leaves the visual tree it asks its view model, if the data
 * context is one, to detach.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages
{
    public partial class PosProductGridPageView : UserControl
    {
        public PosProductGridPageView()
        {
            // This must run first, since it creates the named lists that the following lines give
            // templates to.
            InitializeComponent();

            // The lists' item templates are the page's builders.
            ProductsList.ItemTemplate = RowTemplate.Of<object>(PageViewBuilders.BuildProductCardButton);
            PromotionsList.ItemTemplate = RowTemplate.Of<object>(PageViewBuilders.BuildPromotionRow);
            CartList.ItemTemplate = RowTemplate.Of<object>(PageViewBuilders.BuildCartLineRow);
            ParkedCartsList.ItemTemplate = RowTemplate.Of<object>(PageViewBuilders.BuildParkedCartRow);
            CustomerResultsList.ItemTemplate = RowTemplate.Of<object>(PageViewBuilders.BuildCustomerResultRow);
            PaymentRowsList.ItemTemplate = RowTemplate.Of<object>(PageViewBuilders.BuildPaymentRow);

            // The page follows the shared cart while it is shown.
            DetachedFromVisualTree += (_, _) => (DataContext as PosProductGridPageViewModel)?.Detach();
        }
    }
}
