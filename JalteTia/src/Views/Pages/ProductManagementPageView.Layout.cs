/*
 * Builds the product management page's visual tree: a catalog panel and two editor dialogs stacked
 * in one grid cell. Every changing value comes from a binding by path against the DataContext or
 * from a resource looked up by key, through BindPath and BindResource, so the view keeps no state
 * of its own beyond one shared margin. Each dialog overlay is shown or hidden by a boolean
 * view-model property and is added after the catalog so it draws over it. Small factory helpers
 * build the repeated pieces (labelled fields, inputs, combo boxes, message lines, dialog buttons),
 * so both editors are built from the same parts.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using JalteTia.Converters;

namespace JalteTia.Views.Pages;

public partial class ProductManagementPageView : Avalonia.Controls.UserControl
{
    /// <summary>
    /// Right and bottom margin shared by the search box, the checkbox and every toolbar button,
    /// giving a 12-unit gap between items and an 8-unit gap between rows once the wrap panel wraps.
    /// </summary>
    private static readonly Thickness ToolbarItemMargin = new Thickness(0, 0, 12, 8);

    /// <summary>
    /// The grid has no row or column definitions, so all three children share one cell and later
    /// children draw above earlier ones; the editors must come after the catalog panel so that,
    /// when visible, they cover it.
    /// </summary>
    private void InitializeComponent()
    {
        var rootGrid = new Grid();
        Content = rootGrid;

        rootGrid.Children.Add(CreateCatalogPanel());
        rootGrid.Children.Add(CreateProductEditor());
        rootGrid.Children.Add(CreateCategoryEditor());
    }

    /// <summary>
    /// The header is docked to the top and the lists grid is added last, because a DockPanel
    /// stretches its last child over the remaining space; the lists therefore take whatever height
    /// the header leaves.
    /// </summary>
    private Control CreateCatalogPanel()
    {
        var dockPanel = new DockPanel { Margin = new Thickness(24) };

        var header = new StackPanel { Spacing = 12, Margin = new Thickness(0, 0, 0, 20) };
        DockPanel.SetDock(header, Dock.Top);
        dockPanel.Children.Add(header);

        var title = new TextBlock { Text = "Product Management", FontSize = 24, FontWeight = FontWeight.Bold };
        BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
        header.Children.Add(title);

        var readOnlyNotice = new TextBlock
        {
            Text = "Catalog is managed in the back office (Admin Panel). Changes here are disabled.",
            FontWeight = FontWeight.Bold
        };
        BindResource(readOnlyNotice, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        var readOnlyBanner = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16, 12),
            Child = readOnlyNotice
        };
        // The banner appears only while IsCatalogReadOnly is true; its wording is fixed and not
        // bound.
        BindPath(readOnlyBanner, IsVisibleProperty, "IsCatalogReadOnly");
        BindResource(readOnlyBanner, Border.BackgroundProperty, "BgSurfaceAltBrush");
        BindResource(readOnlyBanner, Border.BorderBrushProperty, "WarningBrush");
        header.Children.Add(readOnlyBanner);

        var toolbar = new WrapPanel { Orientation = Orientation.Horizontal };
        header.Children.Add(toolbar);

        var search = CreateFormInput("SearchText", "Search by name, barcode, PLU...");
        search.Width = 350;
        search.Margin = ToolbarItemMargin;
        toolbar.Children.Add(search);

        var showArchived = new CheckBox
        {
            Content = "Show Archived",
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 15,
            Margin = ToolbarItemMargin
        };
        BindPath(showArchived, ToggleButton.IsCheckedProperty, "ShowArchived");
        toolbar.Children.Add(showArchived);

        // Editing actions disappear entirely when CanEditCatalog is false, while Export CSV passes
        // null for the visibility path and stays visible in every state.
        toolbar.Children.Add(CreateToolbarButton("outline", "CSV Template", "DownloadCsvTemplateCommand", "CanEditCatalog"));
        toolbar.Children.Add(CreateToolbarButton("outline", "Import CSV", "ImportCsvCommand", "CanEditCatalog"));
        toolbar.Children.Add(CreateToolbarButton("outline", "Export CSV", "ExportCsvCommand", null));
        toolbar.Children.Add(CreateToolbarButton("primary", "+ Product", "AddProductCommand", "CanEditCatalog"));
        toolbar.Children.Add(CreateToolbarButton("outline", "+ Category", "AddCategoryCommand", "CanEditCatalog"));

        // Track All and Untrack All work the other way round: visibility follows
        // IsInventoryEnabled and CanEditCatalog only disables them, so with inventory on and
        // editing off they stay on screen but greyed out.
        var trackAll = CreateToolbarButton("outline", "Track All", "TrackAllStockCommand", "IsInventoryEnabled");
        BindPath(trackAll, IsEnabledProperty, "CanEditCatalog");
        toolbar.Children.Add(trackAll);

        var untrackAll = CreateToolbarButton("outline", "Untrack All", "UntrackAllStockCommand", "IsInventoryEnabled");
        BindPath(untrackAll, IsEnabledProperty, "CanEditCatalog");
        toolbar.Children.Add(untrackAll);

        // Status and error lines both collapse when their text is null or empty; only the error
        // line wraps, so a long error grows downwards instead of running on one line.
        header.Children.Add(CreateMessageText("StatusMessage", "AccentBrush"));

        var errorText = CreateMessageText("ErrorMessage", "DangerBrush");
        errorText.TextWrapping = TextWrapping.Wrap;
        header.Children.Add(errorText);

        // A fixed 300-unit category column, an empty 16-unit spacer column and a product column
        // taking all remaining width; the two cards go into columns 0 and 2.
        var lists = new Grid { ColumnDefinitions = new ColumnDefinitions("300,16,*") };
        dockPanel.Children.Add(lists);

        var categoriesHeader = new StackPanel { Margin = new Thickness(16, 16, 16, 8), Spacing = 6 };
        DockPanel.SetDock(categoriesHeader, Dock.Top);

        var categoriesTitle = new TextBlock { Text = "Categories", FontSize = 18, FontWeight = FontWeight.Bold };
        BindResource(categoriesTitle, TextBlock.FontFamilyProperty, "FontDisplay");
        categoriesHeader.Children.Add(categoriesTitle);

        var showAllProducts = new Button { Content = "Show All Products", Height = 34, FontSize = 13 };
        showAllProducts.Classes.Add("outline");
        BindPath(showAllProducts, Button.CommandProperty, "ShowAllProductsCommand");
        // The button shows only while SelectedCategory is non-null, using the converter to turn
        // the reference into a boolean.
        BindPath(showAllProducts, IsVisibleProperty, "SelectedCategory", ObjectConverters.IsNotNull);
        categoriesHeader.Children.Add(showAllProducts);

        var categoriesList = new ItemsControl
        {
            Margin = new Thickness(0, 0, 0, 12),
            ItemTemplate = CreateCategoryItemTemplate()
        };
        BindPath(categoriesList, ItemsControl.ItemsSourceProperty, "Categories");

        // The header is docked to the top and the scroll viewer is added last, so only the
        // category items scroll while the title and button stay in place.
        var categoriesPanel = new DockPanel();
        categoriesPanel.Children.Add(categoriesHeader);
        categoriesPanel.Children.Add(new ScrollViewer { Content = categoriesList });

        var categoriesCard = CreateCard(categoriesPanel);
        Grid.SetColumn(categoriesCard, 0);
        lists.Children.Add(categoriesCard);

        var productsList = new ItemsControl { ItemTemplate = CreateProductItemTemplate() };
        BindPath(productsList, ItemsControl.ItemsSourceProperty, "Products");

        var productsCard = CreateCard(new ScrollViewer { Content = productsList });
        Grid.SetColumn(productsCard, 2);
        lists.Children.Add(productsCard);

        return dockPanel;
    }

    /// <summary>
    /// Builds the product form and wraps it in a 560-wide overlay that is shown while
    /// IsProductEditorOpen is true; every input is bound by path to a view-model property of the
    /// same name.
    /// </summary>
    private Control CreateProductEditor()
    {
        var form = new StackPanel { Spacing = 16 };

        // The title text comes from EditingProduct through the converter, with both candidate
        // titles passed as one pipe-separated parameter; which one appears is decided by the
        // converter.
        form.Children.Add(CreateDialogTitle("EditingProduct", "Add Product|Edit Product"));
        form.Children.Add(CreateField("Name", CreateFormInput("ProductName", null)));

        var codes = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,*") };
        var barcodeField = CreateField("Barcode (GTIN)", CreateFormInput("ProductBarcode", "Scanned from package"));
        Grid.SetColumn(barcodeField, 0);
        codes.Children.Add(barcodeField);
        var pluField = CreateField("PLU Code", CreateFormInput("ProductPlu", "Short manual code"));
        Grid.SetColumn(pluField, 2);
        codes.Children.Add(pluField);
        form.Children.Add(codes);

        // Five columns with 12-unit gaps: the price takes the first, and the unit field spans
        // columns 2 to 4, so its label can use the rest of the row while the combo box itself
        // stays 200 wide and left-aligned.
        var pricing = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,*,12,*") };
        var priceInput = CreateFormInput("ProductPrice", null);
        BindResource(priceInput, TemplatedControl.FontFamilyProperty, "FontDisplay");
        priceInput.FontSize = 18;
        var priceField = CreateField("Price", priceInput);
        Grid.SetColumn(priceField, 0);
        pricing.Children.Add(priceField);

        var unitSelector = CreateComboBox("Units");
        BindPath(unitSelector, SelectingItemsControl.SelectedItemProperty, "SelectedUnit");
        unitSelector.Width = 200;
        unitSelector.HorizontalAlignment = HorizontalAlignment.Left;
        var unitField = CreateField("Unit", unitSelector);
        Grid.SetColumn(unitField, 2);
        Grid.SetColumnSpan(unitField, 3);
        pricing.Children.Add(unitField);
        form.Children.Add(pricing);

        // Items come from TaxLabels, with panel and item templates built by
        // CreateTaxLabelsPanelTemplate and CreateTaxLabelItemTemplate; the list sits in a rounded
        // box tinted with BgSurfaceAltBrush.
        var taxLabelsList = new ItemsControl
        {
            ItemsPanel = CreateTaxLabelsPanelTemplate(),
            ItemTemplate = CreateTaxLabelItemTemplate()
        };
        BindPath(taxLabelsList, ItemsControl.ItemsSourceProperty, "TaxLabels");
        var taxLabelsBox = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12),
            Child = taxLabelsList
        };
        BindResource(taxLabelsBox, Border.BackgroundProperty, "BgSurfaceAltBrush");
        var taxLabelsField = new StackPanel { Spacing = 6 };
        taxLabelsField.Children.Add(CreateFieldLabel("Tax Labels (select one or more)"));
        taxLabelsField.Children.Add(taxLabelsBox);
        form.Children.Add(taxLabelsField);

        var assignment = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,*") };
        // The category is stored as an id: each option shows its Name, and the Id of the chosen
        // option flows to ProductCategoryId, unlike the unit and station selectors, which bind
        // whole items through SelectedItem.
        var categorySelector = CreateComboBox("CategoryOptions");
        BindPath(categorySelector, SelectingItemsControl.SelectedValueProperty, "ProductCategoryId");
        categorySelector.SelectedValueBinding = new Binding("Id");
        categorySelector.DisplayMemberBinding = new Binding("Name");
        var categoryField = CreateField("Category", categorySelector);
        Grid.SetColumn(categoryField, 0);
        assignment.Children.Add(categoryField);

        var stationSelector = CreateComboBox("PrepStations");
        BindPath(stationSelector, SelectingItemsControl.SelectedItemProperty, "SelectedPrepStation");
        var stationField = CreateField("Prep. Station", stationSelector);
        Grid.SetColumn(stationField, 2);
        assignment.Children.Add(stationField);
        form.Children.Add(assignment);

        // The whole stock section hides when IsInventoryEnabled is false; inside it the minimum
        // stock field also needs ProductTrackStock, so it shows only when both are true.
        var stockSection = new StackPanel { Spacing = 16 };
        BindPath(stockSection, IsVisibleProperty, "IsInventoryEnabled");

        var trackStockRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 16,
            Margin = new Thickness(0, 4, 0, 0)
        };
        var trackStockSwitch = new ToggleSwitch { OnContent = "On", OffContent = "Off" };
        BindPath(trackStockSwitch, ToggleButton.IsCheckedProperty, "ProductTrackStock");
        trackStockRow.Children.Add(trackStockSwitch);
        trackStockRow.Children.Add(new TextBlock
        {
            Text = "Track Stock",
            FontSize = 16,
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        });
        stockSection.Children.Add(trackStockRow);

        var minStockInput = CreateFormInput("ProductMinStock", "e.g. 10");
        minStockInput.Width = 200;
        minStockInput.HorizontalAlignment = HorizontalAlignment.Left;
        var minStockField = CreateField("Min Stock Level (optional)", minStockInput);
        BindPath(minStockField, IsVisibleProperty, "ProductTrackStock");
        stockSection.Children.Add(minStockField);
        form.Children.Add(stockSection);

        form.Children.Add(CreateMessageText("ProductFormError", "DangerBrush"));
        form.Children.Add(CreateDialogButtons("CancelProductEditCommand", "Save Product", "SaveProductCommand"));

        // Forms taller than 700 units scroll inside the dialog instead of growing with their
        // content.
        var scroller = new ScrollViewer { MaxHeight = 700, Content = form };
        return CreateDialogOverlay("IsProductEditorOpen", 560, scroller);
    }

    /// <summary>
    /// Same dialog pattern as the product editor, but narrower at 460 and without a scroll viewer,
    /// since the form holds only a name, a parent and the buttons.
    /// </summary>
    private Control CreateCategoryEditor()
    {
        var form = new StackPanel { Spacing = 16 };

        form.Children.Add(CreateDialogTitle("EditingCategory", "Add Category|Edit Category"));
        form.Children.Add(CreateField("Category Name", CreateFormInput("CategoryName", null)));

        // Uses the same Id/Name scheme as the product's category selector; when CategoryParentId
        // matches no option nothing is selected and the placeholder text is shown.
        var parentSelector = CreateComboBox("ParentCategoryOptions");
        BindPath(parentSelector, SelectingItemsControl.SelectedValueProperty, "CategoryParentId");
        parentSelector.SelectedValueBinding = new Binding("Id");
        parentSelector.DisplayMemberBinding = new Binding("Name");
        parentSelector.PlaceholderText = "None (top level)";
        form.Children.Add(CreateField("Parent Category (optional)", parentSelector));

        form.Children.Add(CreateDialogButtons("CancelCategoryEditCommand", "Save Category", "SaveCategoryCommand"));

        return CreateDialogOverlay("IsCategoryEditorOpen", 460, form);
    }

    /// <summary>
    /// The style class picks the button's look, for example "primary" or "outline"; a null
    /// visibility path leaves IsVisible unbound, so the button is always shown.
    /// </summary>
    private static Button CreateToolbarButton(string styleClass, string text, string commandPath, string? visibilityPath)
    {
        var button = new Button { Content = text, Margin = ToolbarItemMargin };
        button.Classes.Add(styleClass);
        BindPath(button, Button.CommandProperty, commandPath);
        if (visibilityPath != null)
        {
            BindPath(button, IsVisibleProperty, visibilityPath);
        }
        return button;
    }

    /// <summary>
    /// Text and visibility are bound to the same path; IsNotNullOrEmpty hides the block whenever
    /// there is no message, so an empty message leaves no blank line in the stack panel around it.
    /// </summary>
    private static TextBlock CreateMessageText(string path, string brushKey)
    {
        var text = new TextBlock { FontWeight = FontWeight.Bold };
        BindPath(text, TextBlock.TextProperty, path);
        BindResource(text, TextBlock.ForegroundProperty, brushKey);
        BindPath(text, IsVisibleProperty, path, StringConverters.IsNotNullOrEmpty);
        return text;
    }

    /// <summary>
    /// Rounded card with a fixed thin border brush; only the background follows the theme, through
    /// the BgSurfaceBrush resource.
    /// </summary>
    private static Border CreateCard(Control content)
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(14),
            BorderBrush = new ImmutableSolidColorBrush(0x0F000000u),
            BorderThickness = new Thickness(1),
            Child = content
        };
        BindResource(card, Border.BackgroundProperty, "BgSurfaceBrush");
        return card;
    }

    /// <summary>
    /// The dialog is centred at the given width with a shadow, and the outer border stretches over
    /// the whole cell with its own background, so while the bound flag is true it covers the
    /// catalog and takes pointer input meant for what lies beneath.
    /// </summary>
    private static Border CreateDialogOverlay(string visibilityPath, double width, Control content)
    {
        var dialog = new Border
        {
            CornerRadius = new CornerRadius(20),
            Padding = new Thickness(32),
            Width = width,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            BoxShadow = BoxShadows.Parse("0 20 60 0 #30000000"),
            Child = content
        };
        BindResource(dialog, Border.BackgroundProperty, "BgSurfaceBrush");

        var overlay = new Border
        {
            Background = new ImmutableSolidColorBrush(0x80000000u),
            Child = dialog
        };
        BindPath(overlay, IsVisibleProperty, visibilityPath);
        return overlay;
    }

    /// <summary>
    /// Font family comes from the FontDisplay resource, as for the page title, so dialog titles
    /// match the page heading.
    /// </summary>
    private static TextBlock CreateDialogTitle(string path, string titles)
    {
        var title = new TextBlock { FontSize = 22, FontWeight = FontWeight.Bold };
        BindPath(title, TextBlock.TextProperty, path, NullToTextConverter.Instance, titles);
        BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
        return title;
    }

    private static TextBlock CreateFieldLabel(string text)
    {
        var label = new TextBlock { Text = text, FontSize = 15, FontWeight = FontWeight.Bold };
        BindResource(label, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        return label;
    }

    /// <summary>
    /// Label above input with 4 units between them; the label style comes from CreateFieldLabel.
    /// </summary>
    private static StackPanel CreateField(string label, Control input)
    {
        var field = new StackPanel { Spacing = 4 };
        field.Children.Add(CreateFieldLabel(label));
        field.Children.Add(input);
        return field;
    }

    /// <summary>
    /// Every text input gets the form-input style class; the watermark is set only when one is
    /// given, so null leaves the control's default.
    /// </summary>
    private static TextBox CreateFormInput(string path, string? watermark)
    {
        var input = new TextBox();
        input.Classes.Add("form-input");
        BindPath(input, TextBox.TextProperty, path);
        if (watermark != null)
        {
            input.Watermark = watermark;
        }
        return input;
    }

    /// <summary>
    /// Only the items source is bound here; callers add their own selection binding, because some
    /// selectors bind SelectedItem and others SelectedValue.
    /// </summary>
    private static ComboBox CreateComboBox(string itemsPath)
    {
        var comboBox = new ComboBox
        {
            Height = 48,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FontSize = 15
        };
        BindPath(comboBox, ItemsControl.ItemsSourceProperty, itemsPath);
        return comboBox;
    }

    /// <summary>
    /// Cancel on the left and Save on the right share the width equally in two star columns with a
    /// 12-unit gap.
    /// </summary>
    private static Grid CreateDialogButtons(string cancelCommandPath, string saveText, string saveCommandPath)
    {
        var buttons = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,12,*"),
            Margin = new Thickness(0, 8, 0, 0)
        };

        var cancel = new Button { Content = "Cancel", HorizontalAlignment = HorizontalAlignment.Stretch };
        cancel.Classes.Add("outline");
        BindPath(cancel, Button.CommandProperty, cancelCommandPath);
        Grid.SetColumn(cancel, 0);
        buttons.Children.Add(cancel);

        var save = new Button { Content = saveText, HorizontalAlignment = HorizontalAlignment.Stretch };
        save.Classes.Add("primary");
        BindPath(save, Button.CommandProperty, saveCommandPath);
        Grid.SetColumn(save, 2);
        buttons.Children.Add(save);

        return buttons;
    }

    /// <summary>
    /// A binding with only a path has no source of its own, so it resolves against the target's
    /// DataContext; the converter parameter is applied only together with a converter and is
    /// ignored when no converter is given.
    /// </summary>
    private static void BindPath(Control target, AvaloniaProperty property, string path, IValueConverter? converter = null, object? converterParameter = null)
    {
        var binding = new Binding(path);
        if (converter != null)
        {
            binding.Converter = converter;
            binding.ConverterParameter = converterParameter;
        }
        target.Bind(property, binding);
    }

    /// <summary>
    /// Binds to the resource observable instead of reading the resource once, so the property
    /// follows whatever resource is found under the key, including one that becomes reachable only
    /// after the control joins the tree.
    /// </summary>
    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }
}
