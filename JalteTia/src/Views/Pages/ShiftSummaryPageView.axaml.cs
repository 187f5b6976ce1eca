/*
 * Builds the shift page entirely in code. A root grid stacks five layers in one cell: the X-report
 * summary, a manager PIN dialog, a cash-movement dialog, the close-shift reconciliation view and
 * the open-shift form. Every control reads from the inherited data context through path bindings
 * and takes theme values through resource keys. Which layer shows is therefore decided only by
 * view-model flags such as HasOpenShift, IsCloseShiftMode and IsCashMovementDialogOpen. Small
 * factory helpers make the cards, labels, amount rows and buttons, and all of them bind through
 * BindValue and BindResource.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;

using JalteTia.Application.Shifts.Commands;
using JalteTia.Application.Shifts.Queries;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

public partial class ShiftSummaryPageView : UserControl
{
    /// <summary>
    /// ARGB literal with a low alpha byte, a faint black used for card outlines and divider lines.
    /// </summary>
    private static readonly IBrush HairlineBrush = new ImmutableSolidColorBrush(0x10000000u);
    /// <summary>
    /// ARGB literal with alpha 0x80, a half-transparent black that dims the page behind the
    /// cash-movement dialog.
    /// </summary>
    private static readonly IBrush OverlayBrush = new ImmutableSolidColorBrush(0x80000000u);
    /// <summary>
    /// Foreground for the two hand-built Close Shift buttons, which set their colours directly
    /// instead of through a style class.
    /// </summary>
    private static readonly IBrush WhiteBrush = new ImmutableSolidColorBrush(Colors.White);

    /// <summary>
    /// The whole tree is built at construction; its bindings resolve later, once a data context
    /// with the expected property names reaches the view.
    /// </summary>
    public ShiftSummaryPageView() => PopulateContent(null!, this);

    private static void PopulateContent(IServiceProvider serviceProvider, ShiftSummaryPageView view)
    {
        // All layers share one grid cell and overlap; which one draws on top is decided by ZIndex
        // first, then by the order of insertion.
        var root = new Grid();
        view.Content = root;

        root.Children.Add(BuildSummaryView());

        // ZIndex 10 lifts the PIN dialog above the summary, close and open views, which keep the
        // default of 0. Its data context is the ManagerPinDialog property of the page's data
        // context, not the page view model itself.
        var pinDialog = new ManagerPinDialogView { ZIndex = 10 };
        pinDialog.Bind(StyledElement.DataContextProperty, new Binding("ManagerPinDialog"));
        root.Children.Add(pinDialog);

        // The cash-movement overlay also has ZIndex 10, and it is added after the PIN dialog, so
        // it draws over that dialog when both are visible.
        root.Children.Add(BuildCashMovementDialog());
        // Shown in place of the summary: its visibility is IsCloseShiftMode, the exact inverse of
        // the summary scroll viewer's.
        root.Children.Add(BuildCloseShiftView());
        // Added last so it covers the empty summary while no shift is open.
        root.Children.Add(BuildOpenShiftView());

        // Gives the view its own name scope and marks it complete; no control built here gets a
        // Name, so the scope stays empty.
        var nameScope = new NameScope();
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    private static Control BuildSummaryView()
    {
        // The close and open views use the same 700-wide column with 24 spacing and a 40 margin,
        // so switching layers keeps the content aligned.
        var panel = new StackPanel { MaxWidth = 700, Spacing = 24, Margin = new Thickness(40) };

        var header = new StackPanel { Spacing = 4 };
        var title = new TextBlock { Text = "Shift Summary (X-Report)", FontSize = 24, FontWeight = FontWeight.Bold };
        BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
        header.Children.Add(title);

        var info = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var cashier = new TextBlock { FontSize = 16, FontWeight = FontWeight.Bold };
        BindValue(cashier, TextBlock.TextProperty, "CashierName");
        BindResource(cashier, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        info.Children.Add(cashier);

        var separator = new TextBlock { Text = "—", FontSize = 16 };
        BindResource(separator, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        info.Children.Add(separator);

        var started = new TextBlock { FontSize = 16 };
        BindResource(started, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // A one-item MultiBinding is used only to apply StringFormat, which prefixes "Started " to
        // ShiftStartedAt in its default string form.
        started.Bind(TextBlock.TextProperty, new MultiBinding
        {
            StringFormat = "Started {0}",
            Bindings = { new Binding("ShiftStartedAt") }
        });
        info.Children.Add(started);
        header.Children.Add(info);
        panel.Children.Add(header);

        var sales = new StackPanel { Spacing = 16 };
        sales.Children.Add(SectionTitle("Sales Summary"));
        // Four equal star columns, one for each counter; every CountColumn stacks its caption over
        // its value in row 0.
        var counts = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        counts.Children.Add(CountColumn("Total Invoices", "TotalInvoices", 0));
        counts.Children.Add(CountColumn("Normal", "NormalCount", 1));
        counts.Children.Add(CountColumn("Refunds", "RefundCount", 2));
        counts.Children.Add(CountColumn("Training", "TrainingCount", 3));
        sales.Children.Add(counts);
        panel.Children.Add(Card(sales, 16));

        var revenue = new StackPanel { Spacing = 16 };
        revenue.Children.Add(SectionTitle("Revenue by Payment Type"));
        var paymentTypes = new ItemsControl { ItemTemplate = CreatePaymentTypeItemTemplate() };
        // The FuncDataTemplate below matches only PaymentTypeSummary items, so each entry of
        // PaymentTypeTotals must be of that type to get the row layout.
        BindValue(paymentTypes, ItemsControl.ItemsSourceProperty, "PaymentTypeTotals");
        revenue.Children.Add(paymentTypes);
        revenue.Children.Add(Divider());
        // The label sits in the star column and the bold amount in the Auto column, which pushes
        // the amount to the right edge.
        var total = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        total.Children.Add(SectionTitle("Total Sales"));
        total.Children.Add(HighlightedAmount("TotalSales", "AccentBrush", 0));
        revenue.Children.Add(total);
        panel.Children.Add(Card(revenue, 16));

        var drawer = new StackPanel { Spacing = 12 };
        drawer.Children.Add(SectionTitle("Cash in Drawer"));
        var drawerRows = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto"),
            Margin = new Thickness(0, 4)
        };
        // These rows spell out the expected-cash sum. The format strings only prepend a sign to
        // the N2 text, so a CashRefunds of 25 shows "-25.00" and a CashIn of 100 shows "+100.00".
        AddAmountRow(drawerRows, 0, "Opening Float", "OpeningFloat", "{0:N2}");
        AddAmountRow(drawerRows, 1, "+ Cash Sales", "CashSales", "+{0:N2}");
        AddAmountRow(drawerRows, 2, "- Cash Refunds", "CashRefunds", "-{0:N2}");
        AddAmountRow(drawerRows, 3, "+ Cash In", "CashIn", "+{0:N2}");
        AddAmountRow(drawerRows, 4, "- Cash Out", "CashOut", "-{0:N2}");
        drawer.Children.Add(drawerRows);
        drawer.Children.Add(Divider());
        var expected = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        expected.Children.Add(SectionTitle("= Expected Cash"));
        // The "= Expected Cash" figure is bound to CashInDrawer, while the close view shows a
        // separate ExpectedCash property.
        expected.Children.Add(HighlightedAmount("CashInDrawer", "AccentBrush", 0));
        drawer.Children.Add(expected);
        panel.Children.Add(Card(drawer, 12));

        var movements = new StackPanel { Spacing = 12 };
        movements.Children.Add(SectionTitle("Cash Movements"));
        var movementList = new ItemsControl { ItemTemplate = CreateCashMovementItemTemplate() };
        // Bound to CashMovements; each item is drawn by the CashMovementDto template further down.
        BindValue(movementList, ItemsControl.ItemsSourceProperty, "CashMovements");
        movements.Children.Add(movementList);
        var noMovements = new TextBlock { Text = "No cash movements", FontSize = 14 };
        BindResource(noMovements, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        // The leading "!" turns Count into a boolean and negates it, so the placeholder shows only
        // when the list has zero items.
        BindValue(noMovements, Visual.IsVisibleProperty, "!CashMovements.Count");
        movements.Children.Add(noMovements);
        panel.Children.Add(Card(movements, 12));

        var actions = new WrapPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
        // The "primary" class picks up whatever styles target it. The right margin spaces the
        // buttons because the WrapPanel is given no spacing of its own.
        var cashIn = StyledButton("primary", "Cash In", "CashInCommand", 140, 48);
        cashIn.Margin = new Thickness(0, 0, 12, 0);
        actions.Children.Add(cashIn);
        var cashOut = StyledButton("primary", "Cash Out", "CashOutCommand", 140, 48);
        cashOut.Margin = new Thickness(0, 0, 12, 0);
        actions.Children.Add(cashOut);

        // Built by hand instead of with StyledButton so it can take the danger background and
        // white bold text.
        var closeShift = new Button
        {
            Content = "Close Shift",
            Foreground = WhiteBrush,
            FontWeight = FontWeight.Bold,
            Width = 160,
            Height = 48,
            Margin = new Thickness(0, 0, 12, 0),
            CornerRadius = new CornerRadius(10),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        // This only starts the close flow; the view swaps once the view model sets
        // IsCloseShiftMode.
        BindValue(closeShift, Button.CommandProperty, "BeginCloseShiftCommand");
        BindResource(closeShift, TemplatedControl.BackgroundProperty, "DangerBrush");
        actions.Children.Add(closeShift);
        panel.Children.Add(actions);

        var scroll = new ScrollViewer { Content = panel };
        // Hidden while closing a shift; the close view uses the inverse flag, so exactly one of
        // the two is visible.
        BindValue(scroll, Visual.IsVisibleProperty, "!IsCloseShiftMode");
        return scroll;
    }

    private static Control BuildCashMovementDialog()
    {
        // Stretches over the whole root cell, and as a Border with a background it takes pointer
        // input, so the page behind it can't be clicked while it shows.
        var overlay = new Border { Background = OverlayBrush, ZIndex = 10 };
        BindValue(overlay, Visual.IsVisibleProperty, "IsCashMovementDialogOpen");

        var dialog = new Border
        {
            CornerRadius = new CornerRadius(20),
            Padding = new Thickness(32),
            Width = 420,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            BoxShadow = BoxShadows.Parse("0 20 60 0 #30000000")
        };
        BindResource(dialog, Border.BackgroundProperty, "BgSurfaceBrush");

        var content = new StackPanel { Spacing = 20 };
        var title = new TextBlock { FontSize = 22, FontWeight = FontWeight.Bold };
        // The title text comes from the view model, so this one dialog serves both Cash In and
        // Cash Out.
        BindValue(title, TextBlock.TextProperty, "CashMovementTitle");
        BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
        content.Children.Add(title);

        var amountField = new StackPanel { Spacing = 6 };
        amountField.Children.Add(FieldLabel("Amount"));
        amountField.Children.Add(AmountBox("CashMovementAmount"));
        content.Children.Add(amountField);

        var reasonField = new StackPanel { Spacing = 6 };
        reasonField.Children.Add(FieldLabel("Reason"));
        var reason = new TextBox
        {
            Watermark = "e.g. Petty cash",
            FontSize = 15,
            FontWeight = FontWeight.Bold,
            Height = 52,
            Padding = new Thickness(12, 0),
            CornerRadius = new CornerRadius(10),
            VerticalContentAlignment = VerticalAlignment.Center
        };
        BindValue(reason, TextBox.TextProperty, "CashMovementReason");
        reasonField.Children.Add(reason);
        content.Children.Add(reasonField);

        // Shown only while CashMovementError holds text.
        content.Children.Add(ErrorText("CashMovementError"));

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        // Neither button closes the dialog here; it hides only when IsCashMovementDialogOpen turns
        // false.
        buttons.Children.Add(StyledButton("primary", "Record", "RecordCashMovementCommand", 140, 48));
        buttons.Children.Add(StyledButton("outline", "Cancel", "CancelCashMovementCommand", 140, 48));
        content.Children.Add(buttons);

        dialog.Child = content;
        overlay.Child = dialog;
        return overlay;
    }

    private static Control BuildCloseShiftView()
    {
        var panel = new StackPanel { MaxWidth = 700, Spacing = 24, Margin = new Thickness(40) };

        var title = new TextBlock { Text = "Close Shift", FontSize = 24, FontWeight = FontWeight.Bold };
        BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
        panel.Children.Add(title);

        var summary = new StackPanel { Spacing = 12 };
        summary.Children.Add(SectionTitle("Shift Summary"));
        var summaryRows = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
        };
        AddAmountRow(summaryRows, 0, "Total Sales", "TotalSales", "{0:N2}");
        // A null format shows the invoice count as the binding's plain text, without the N2
        // grouping and decimals.
        AddAmountRow(summaryRows, 1, "Total Invoices", "TotalInvoices", null);
        AddAmountRow(summaryRows, 2, "Expected Cash", "ExpectedCash", "{0:N2}");
        summary.Children.Add(summaryRows);
        panel.Children.Add(Card(summary, 12));

        var reconciliation = new StackPanel { Spacing = 16 };
        reconciliation.Children.Add(SectionTitle("Cash Reconciliation"));
        var countedField = new StackPanel { Spacing = 6 };
        countedField.Children.Add(FieldLabel("Counted Cash (count the drawer)"));
        var counted = new TextBox
        {
            FontSize = 22,
            FontWeight = FontWeight.Bold,
            Width = 240,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // The "form-input" class lets shared styles reach this box. The box edits the text
        // property CountedCashText, while the reconciliation row below shows CountedCash.
        counted.Classes.Add("form-input");
        BindValue(counted, TextBox.TextProperty, "CountedCashText");
        BindResource(counted, TemplatedControl.FontFamilyProperty, "FontDisplay");
        countedField.Children.Add(counted);
        reconciliation.Children.Add(countedField);
        reconciliation.Children.Add(Divider());

        var result = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
        };
        // A 15-point label without the secondary colour, so these rows read stronger than the
        // summary card's rows.
        AddAmountRow(result, 0, "Expected Cash", "ExpectedCash", "{0:N2}", 15, false);
        AddAmountRow(result, 1, "Counted Cash", "CountedCash", "{0:N2}", 15, false);
        var discrepancyLabel = SectionTitle("Discrepancy");
        Grid.SetRow(discrepancyLabel, 2);
        result.Children.Add(discrepancyLabel);
        // Two amounts share row 2, column 1 and the Discrepancy binding. IsDiscrepancyPositive
        // shows the accent copy and hides the danger copy, and false does the reverse, so only the
        // colour changes.
        var discrepancyOver = HighlightedAmount("Discrepancy", "AccentBrush", 2);
        BindValue(discrepancyOver, Visual.IsVisibleProperty, "IsDiscrepancyPositive");
        result.Children.Add(discrepancyOver);
        var discrepancyShort = HighlightedAmount("Discrepancy", "DangerBrush", 2);
        BindValue(discrepancyShort, Visual.IsVisibleProperty, "!IsDiscrepancyPositive");
        result.Children.Add(discrepancyShort);
        reconciliation.Children.Add(result);
        panel.Children.Add(Card(reconciliation, 16));

        var warning = new Border { CornerRadius = new CornerRadius(10), Padding = new Thickness(16) };
        BindResource(warning, Border.BackgroundProperty, "WarningBgBrush");
        // The warning box appears only while HasCloseWarning is true.
        BindValue(warning, Visual.IsVisibleProperty, "HasCloseWarning");
        var warningText = new TextBlock { FontWeight = FontWeight.Bold };
        BindValue(warningText, TextBlock.TextProperty, "CloseWarningMessage");
        BindResource(warningText, TextBlock.ForegroundProperty, "WarningBrush");
        warning.Child = warningText;
        panel.Children.Add(warning);

        panel.Children.Add(ErrorText("CloseShiftError"));

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        var confirm = new Button
        {
            Content = "Close Shift",
            Foreground = WhiteBrush,
            FontWeight = FontWeight.Bold,
            FontSize = 16,
            Width = 180,
            Height = 52,
            CornerRadius = new CornerRadius(10),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        BindValue(confirm, Button.CommandProperty, "ConfirmCloseShiftCommand");
        BindResource(confirm, TemplatedControl.BackgroundProperty, "DangerBrush");
        // Disabled for exactly as long as the warning box is visible, because both read
        // HasCloseWarning.
        BindValue(confirm, InputElement.IsEnabledProperty, "!HasCloseWarning");
        buttons.Children.Add(confirm);
        // The summary returns only when IsCloseShiftMode becomes false after this command.
        buttons.Children.Add(StyledButton("outline", "Back", "CancelCloseShiftCommand", 120, 52));
        panel.Children.Add(buttons);

        var scroll = new ScrollViewer { Content = panel };
        BindValue(scroll, Visual.IsVisibleProperty, "IsCloseShiftMode");
        return scroll;
    }

    /// <summary>
    /// Shown while the cashier has no open shift: the opening float and Open Shift, and the
    /// result of the last close.
    /// </summary>
    private static Control BuildOpenShiftView()
    {
        var panel = new StackPanel { MaxWidth = 700, Spacing = 24, Margin = new Thickness(40) };

        var title = new TextBlock { Text = "Open Shift", FontSize = 24, FontWeight = FontWeight.Bold };
        BindResource(title, TextBlock.FontFamilyProperty, "FontDisplay");
        panel.Children.Add(title);

        var status = new TextBlock { FontSize = 15, FontWeight = FontWeight.Bold, TextWrapping = TextWrapping.Wrap };
        BindValue(status, TextBlock.TextProperty, "StatusMessage");
        // Hidden when the message is null or empty, so an empty line doesn't take up stack
        // spacing.
        BindValue(status, Visual.IsVisibleProperty, "StatusMessage", converter: StringConverters.IsNotNullOrEmpty);
        panel.Children.Add(status);

        var form = new StackPanel { Spacing = 16 };
        form.Children.Add(SectionTitle("No shift is open"));
        var floatField = new StackPanel { Spacing = 6 };
        floatField.Children.Add(FieldLabel("Opening Float"));
        // The opening float is entered as text and bound to OpeningFloatText.
        floatField.Children.Add(AmountBox("OpeningFloatText"));
        form.Children.Add(floatField);
        form.Children.Add(ErrorText("OpenShiftError"));
        form.Children.Add(StyledButton("primary", "Open Shift", "OpenShiftCommand", 160, 48));
        panel.Children.Add(Card(form, 16));

        var scroll = new ScrollViewer { Content = panel };
        // An opaque root background, so the empty summary under this layer doesn't show through.
        BindResource(scroll, TemplatedControl.BackgroundProperty, "BgRootBrush");
        // Visible whenever HasOpenShift is false, whatever IsCloseShiftMode holds.
        BindValue(scroll, Visual.IsVisibleProperty, "!HasOpenShift");
        return scroll;
    }

    /// <summary>A "Cash (2)" label and its amount per payment type.</summary>
    private static IDataTemplate CreatePaymentTypeItemTemplate() =>
        new FuncDataTemplate<PaymentTypeSummary>((_, _) =>
        {
            var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 4) };
            var name = new TextBlock { FontSize = 14 };
            // For example, PaymentType "Card" with Count 3 renders as "Card (3)".
            name.Bind(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0} ({1})",
                Bindings = { new Binding("PaymentType"), new Binding("Count") }
            });
            BindResource(name, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            row.Children.Add(name);
            var amount = new TextBlock { FontSize = 14, FontWeight = FontWeight.Bold };
            Grid.SetColumn(amount, 1);
            // N2 gives two decimals with group separators, so 1234.5 shows as "1,234.50" in a
            // culture that uses comma grouping.
            BindValue(amount, TextBlock.TextProperty, "Amount", "{0:N2}");
            row.Children.Add(amount);
            return row;
        });

    /// <summary>Time, In/Out, reason and amount of one cash movement.</summary>
    private static IDataTemplate CreateCashMovementItemTemplate() =>
        new FuncDataTemplate<CashMovementDto>((_, _) =>
        {
            // Fixed 60 and 50 widths for time and type keep every row aligned. The reason takes
            // the rest of the width and is trimmed with an ellipsis, while the amount keeps its
            // natural width.
            var row = new Grid { ColumnDefinitions = new ColumnDefinitions("60,50,*,Auto"), Margin = new Thickness(0, 4) };
            var time = new TextBlock { FontSize = 14 };
            // A 24-hour time with the date dropped: a movement created at 14:05 shows "14:05".
            BindValue(time, TextBlock.TextProperty, "CreatedAt", "{0:HH:mm}");
            BindResource(time, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            row.Children.Add(time);
            var type = new TextBlock { FontSize = 14, FontWeight = FontWeight.Bold };
            Grid.SetColumn(type, 1);
            BindValue(type, TextBlock.TextProperty, "Type");
            row.Children.Add(type);
            var reason = new TextBlock { FontSize = 14, TextTrimming = TextTrimming.CharacterEllipsis };
            Grid.SetColumn(reason, 2);
            BindValue(reason, TextBlock.TextProperty, "Reason");
            BindResource(reason, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            row.Children.Add(reason);
            var amount = new TextBlock { FontSize = 14, FontWeight = FontWeight.Bold };
            Grid.SetColumn(amount, 3);
            BindValue(amount, TextBlock.TextProperty, "Amount", "{0:N2}");
            row.Children.Add(amount);
            return row;
        });

    /// <summary>
    /// Shared card chrome: a rounded, padded border with a hairline outline and the surface
    /// background from resources.
    /// </summary>
    private static Border Card(Control child, double spacing)
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(24),
            BorderBrush = HairlineBrush,
            BorderThickness = new Thickness(1),
            Child = child
        };
        BindResource(card, Border.BackgroundProperty, "BgSurfaceBrush");
        return card;
    }

    /// <summary>
    /// A one-pixel line that stretches to the width of its parent stack.
    /// </summary>
    private static Border Divider() => new Border { Height = 1, Background = HairlineBrush };

    /// <summary>
    /// A bold 16-point heading. Total rows also use it as their left label, since it gets no row or
    /// column and so lands in row 0, column 0.
    /// </summary>
    private static TextBlock SectionTitle(string text) =>
        new TextBlock { Text = text, FontSize = 16, FontWeight = FontWeight.Bold };

    /// <summary>A 200-wide "0.00" money box in the display font, its text bound to path.</summary>
    private static TextBox AmountBox(string path)
    {
        // Text and font are bound by the caller's path and by the FontDisplay resource; the
        // watermark shows only while the text is empty.
        var amount = new TextBox
        {
            Watermark = "0.00",
            FontSize = 20,
            FontWeight = FontWeight.Bold,
            Height = 52,
            Padding = new Thickness(12, 0),
            CornerRadius = new CornerRadius(10),
            Width = 200,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        BindValue(amount, TextBox.TextProperty, path);
        BindResource(amount, TemplatedControl.FontFamilyProperty, "FontDisplay");
        return amount;
    }

    /// <summary>
    /// A bold caption above an input, coloured by the TextSecondaryBrush resource.
    /// </summary>
    private static TextBlock FieldLabel(string text)
    {
        var label = new TextBlock { Text = text, FontSize = 14, FontWeight = FontWeight.Bold };
        BindResource(label, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        return label;
    }

    /// <summary>
    /// Text and visibility read the same path, so a null or empty message hides the line
    /// completely.
    /// </summary>
    private static TextBlock ErrorText(string path)
    {
        var error = new TextBlock { FontWeight = FontWeight.Bold };
        BindValue(error, TextBlock.TextProperty, path);
        BindResource(error, TextBlock.ForegroundProperty, "DangerBrush");
        BindValue(error, Visual.IsVisibleProperty, path, converter: StringConverters.IsNotNullOrEmpty);
        return error;
    }

    /// <summary>
    /// Puts a small caption over a large value in the given grid column; the value shows the
    /// binding's plain text with no format.
    /// </summary>
    private static StackPanel CountColumn(string label, string path, int column)
    {
        var stack = new StackPanel { Spacing = 4 };
        Grid.SetColumn(stack, column);

        var caption = new TextBlock { Text = label, FontSize = 13 };
        BindResource(caption, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        stack.Children.Add(caption);

        var value = new TextBlock { FontSize = 22, FontWeight = FontWeight.Bold };
        BindValue(value, TextBlock.TextProperty, path);
        stack.Children.Add(value);
        return stack;
    }

    /// <summary>
    /// Adds a label in column 0 and a bold value in column 1 of the given row, so the grid must
    /// already define that row. When secondaryLabel is false, the label keeps the inherited
    /// foreground.
    /// </summary>
    private static void AddAmountRow(Grid grid, int row, string label, string path, string? format, double fontSize = 14, bool secondaryLabel = true)
    {
        var caption = new TextBlock { Text = label, FontSize = fontSize };
        Grid.SetRow(caption, row);
        if (secondaryLabel)
        {
            BindResource(caption, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        }
        grid.Children.Add(caption);

        var value = new TextBlock { FontSize = fontSize, FontWeight = FontWeight.Bold };
        Grid.SetRow(value, row);
        Grid.SetColumn(value, 1);
        BindValue(value, TextBlock.TextProperty, path, format);
        grid.Children.Add(value);
    }

    /// <summary>
    /// A value cell in column 1 of the given row, always formatted N2 in the display font. The
    /// caller picks the colour through a resource key, such as accent or danger.
    /// </summary>
    private static TextBlock HighlightedAmount(string path, string foregroundKey, int row)
    {
        var value = new TextBlock { FontSize = 18, FontWeight = FontWeight.Bold };
        Grid.SetRow(value, row);
        Grid.SetColumn(value, 1);
        BindValue(value, TextBlock.TextProperty, path, "{0:N2}");
        BindResource(value, TextBlock.FontFamilyProperty, "FontDisplay");
        BindResource(value, TextBlock.ForegroundProperty, foregroundKey);
        return value;
    }

    /// <summary>
    /// Size and content alignment are fixed here; the look comes from the style class and the
    /// action from the bound command.
    /// </summary>
    private static Button StyledButton(string styleClass, string content, string commandPath, double width, double height)
    {
        var button = new Button
        {
            Content = content,
            Width = width,
            Height = height,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        button.Classes.Add(styleClass);
        BindValue(button, Button.CommandProperty, commandPath);
        return button;
    }

    /// <summary>
    /// Binds the property to a path on the data context. The format and the converter are set only
    /// when passed, so null leaves the binding's defaults in place.
    /// </summary>
    private static void BindValue(Control target, AvaloniaProperty property, string path, string? format = null, IValueConverter? converter = null)
    {
        var binding = new Binding(path);
        if (format != null)
        {
            binding.StringFormat = format;
        }
        if (converter != null)
        {
            binding.Converter = converter;
        }
        target.Bind(property, binding);
    }

    /// <summary>
    /// GetResourceObservable resolves the key from the control's place in the tree and pushes new
    /// values when the resource changes, so a brush or font defined higher up takes effect once the
    /// control is attached.
    /// </summary>
    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }
}
