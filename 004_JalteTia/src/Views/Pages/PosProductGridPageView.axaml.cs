using Avalonia.Controls;
using Avalonia.Controls.Templates;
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
            // Builds the AXAML tree; the item buttons find their commands through the inherited
            // DataContext.
            InitializeComponent();

            // The lists' item templates are the page's builders (they do not use their service
            // provider).
            ProductsList.ItemTemplate = Template(PageViewBuilders.BuildProductCardButton);
            PromotionsList.ItemTemplate = Template(PageViewBuilders.BuildCartLineGrid);
            CartList.ItemTemplate = Template(PageViewBuilders.BuildRoot);
            ParkedCartsList.ItemTemplate = Template(PageViewBuilders.BuildCardWithActions);
            CustomerResultsList.ItemTemplate = Template(PageViewBuilders.BuildContent);
            PaymentRowsList.ItemTemplate = Template(PageViewBuilders.BuildPageContent);

            // The page follows the shared cart while it is shown.
            DetachedFromVisualTree += (_, _) => (DataContext as PosProductGridPageViewModel)?.Detach();
        }

        private static FuncDataTemplate<object> Template(Func<IServiceProvider, object> build) =>
            new((_, _) => (Control)build(null!));
    }
}
