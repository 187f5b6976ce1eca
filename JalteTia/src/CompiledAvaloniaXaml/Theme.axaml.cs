/*
 * Builds the application's Avalonia theme in code by appending Style objects to a caller-supplied
 * Styles collection: Window and TextBlock defaults, Button variants chosen by class, a TextBox
 * form class and sidebar buttons. CreateStyle builds each style from a Selector and a list of
 * setters. ButtonSelector or ContentPresenterOf make the selector. Set supplies a fixed value, and
 * SetResource supplies a resource key resolved at runtime. Base styles target the Button itself,
 * while hover, pressed and disabled states mostly target the ContentPresenter inside the button's
 * template. Add order matters because a later matching style overrides an earlier one for the same
 * property, so each state style follows the base it changes.
 */
namespace CompiledAvaloniaXaml {
    using System;
    using System.ComponentModel;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Presenters;
    using Avalonia.Controls.Primitives;
    using Avalonia.Input;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Styling;
    
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class ThemeStyles {
        
        /// <summary>
        /// Adds to the collection rather than replacing it, so a second call on the same collection
        /// appends a second copy of every style. Every key passed to SetResource must be defined in
        /// resources reachable from the styled control, or that property keeps its default.
        /// </summary>
        public static void PopulateTheme(System.IServiceProvider serviceProvider, Avalonia.Styling.Styles rootStyles) {
            // FontFamily, FontSize, FontWeight and Foreground are inherited properties, so values
            // set on the Window flow down to descendants that don't set their own.
            rootStyles.Add(CreateStyle(Selectors.OfType(null, typeof(Window)),
                SetResource(TemplatedControl.BackgroundProperty, "BgRootBrush"),
                SetResource(TemplatedControl.FontFamilyProperty, "FontRegular"),
                Set(TemplatedControl.FontSizeProperty, 16D),
                Set(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                SetResource(TemplatedControl.ForegroundProperty, "TextPrimaryBrush")));

            // A style value outranks an inherited one, so every TextBlock uses these three values
            // even inside a parent that sets different ones. FontSize is not set here and is still
            // inherited.
            rootStyles.Add(CreateStyle(Selectors.OfType(null, typeof(TextBlock)),
                SetResource(TextBlock.FontFamilyProperty, "FontRegular"),
                Set(TextBlock.FontWeightProperty, FontWeight.Bold),
                SetResource(TextBlock.ForegroundProperty, "TextPrimaryBrush")));

            // ButtonSelector("primary", ":pointerover") yields Button.primary:pointerover.
            // ContentPresenterOf then descends into that button's template to the presenter named
            // PART_ContentPresenter, so the hover colours land on the inner element that draws the
            // content.
            rootStyles.Add(FilledButton("primary", "AccentBrush"));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("primary", ":pointerover")),
                SetResource(ContentPresenter.BackgroundProperty, "AccentHoverBrush"),
                Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF))));
            // Added after the hover style, so if both match, these disabled colours win.
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("primary", ":disabled")),
                SetResource(ContentPresenter.BackgroundProperty, "BgSurfaceAltBrush"),
                SetResource(ContentPresenter.ForegroundProperty, "TextTertiaryBrush")));

            // Danger buttons get hover and pressed styles but no disabled style in this list.
            rootStyles.Add(FilledButton("danger", "DangerBrush"));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("danger", ":pointerover")),
                SetResource(ContentPresenter.BackgroundProperty, "DangerHoverBrush"),
                Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF))));
            // Pressed and hover set identical values here, so a button that is both hovered and
            // pressed looks the same whichever style wins.
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("danger", ":pressed")),
                SetResource(ContentPresenter.BackgroundProperty, "DangerHoverBrush"),
                Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF))));

            // The success hover and pressed states reuse SuccessTextBrush as a background rather
            // than a separate hover key.
            rootStyles.Add(FilledButton("success", "SuccessBrush"));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("success", ":pointerover")),
                SetResource(ContentPresenter.BackgroundProperty, "SuccessTextBrush"),
                Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF))));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("success", ":pressed")),
                SetResource(ContentPresenter.BackgroundProperty, "SuccessTextBrush"),
                Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF))));
            // Placed last among the success states so it overrides hover and pressed when several
            // match at once.
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("success", ":disabled")),
                SetResource(ContentPresenter.BackgroundProperty, "BgSurfaceAltBrush"),
                SetResource(ContentPresenter.ForegroundProperty, "TextTertiaryBrush")));

            // Unlike FilledButton, this variant draws a 1-pixel border and a fully transparent
            // background. The four Thickness values are left, top, right, bottom, so the padding
            // is horizontal only.
            rootStyles.Add(CreateStyle(ButtonSelector("outline"),
                Set(TemplatedControl.BackgroundProperty, Solid(0x00FFFFFF)),
                SetResource(TemplatedControl.ForegroundProperty, "TextSecondaryBrush"),
                Set(TemplatedControl.BorderBrushProperty, Solid(0x1F000000)),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1D, 1D, 1D, 1D)),
                Set(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10D, 10D, 10D, 10D)),
                Set(Layoutable.HeightProperty, 52D),
                Set(TemplatedControl.PaddingProperty, new Thickness(24D, 0D, 24D, 0D)),
                Set(TemplatedControl.FontSizeProperty, 16D),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
            // Hover changes the Button's own Foreground and BorderBrush here. The next style
            // separately changes the presenter's Background and Foreground, because the
            // presenter's own values take effect on that inner element.
            rootStyles.Add(CreateStyle(ButtonSelector("outline", ":pointerover"),
                SetResource(TemplatedControl.ForegroundProperty, "AccentBrush"),
                SetResource(TemplatedControl.BorderBrushProperty, "AccentBrush")));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("outline", ":pointerover")),
                SetResource(ContentPresenter.BackgroundProperty, "AccentSubtleBrush"),
                SetResource(ContentPresenter.ForegroundProperty, "AccentBrush")));
            // Pressed comes after hover for both the Button and its presenter, so a pressed
            // button, which is normally also hovered, shows the pressed brushes.
            rootStyles.Add(CreateStyle(ButtonSelector("outline", ":pressed"),
                SetResource(TemplatedControl.ForegroundProperty, "AccentHoverBrush"),
                SetResource(TemplatedControl.BorderBrushProperty, "AccentHoverBrush")));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("outline", ":pressed")),
                SetResource(ContentPresenter.BackgroundProperty, "AccentLightBrush"),
                SetResource(ContentPresenter.ForegroundProperty, "AccentHoverBrush")));

            // Only the bottom edge has thickness (3), and its brush is transparent until the
            // selected class applies an accent colour, producing an underline for the active tab.
            rootStyles.Add(CreateStyle(ButtonSelector("tab"),
                Set(TemplatedControl.BackgroundProperty, Solid(0x00FFFFFF)),
                SetResource(TemplatedControl.ForegroundProperty, "TextSecondaryBrush"),
                Set(TemplatedControl.BorderBrushProperty, Solid(0x00FFFFFF)),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0D, 0D, 0D, 3D)),
                Set(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(0D, 0D, 0D, 0D)),
                Set(TemplatedControl.PaddingProperty, new Thickness(18D, 12D, 18D, 12D)),
                Set(TemplatedControl.FontSizeProperty, 16D),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
            // Hover only brightens the text. The background stays transparent, so a tab never
            // shows a hover fill.
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("tab", ":pointerover")),
                Set(ContentPresenter.BackgroundProperty, Solid(0x00FFFFFF)),
                SetResource(ContentPresenter.ForegroundProperty, "TextPrimaryBrush")));
            // "selected" has no leading colon, so it is a plain class rather than a pseudo-class;
            // it applies only while something adds it to the button's Classes.
            rootStyles.Add(CreateStyle(ButtonSelector("tab", "selected"),
                SetResource(TemplatedControl.ForegroundProperty, "AccentBrush"),
                SetResource(TemplatedControl.BorderBrushProperty, "AccentBrush")));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("tab", "selected")),
                SetResource(ContentPresenter.ForegroundProperty, "AccentBrush"),
                SetResource(ContentPresenter.BorderBrushProperty, "AccentBrush")));
            // Comes after the plain tab hover style, so a selected tab keeps its accent text under
            // the pointer instead of switching to TextPrimaryBrush.
            // Button.tab.selected:pointerover matches only when all three are present.
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("tab", "selected", ":pointerover")),
                SetResource(ContentPresenter.ForegroundProperty, "AccentBrush"),
                SetResource(ContentPresenter.BorderBrushProperty, "AccentBrush")));

            // The three numpad classes each repeat the full 88 by 88 size and corner radius
            // because they are separate classes, not modifiers of one base class.
            rootStyles.Add(CreateStyle(ButtonSelector("numpad"),
                Set(Layoutable.WidthProperty, 88D),
                Set(Layoutable.HeightProperty, 88D),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(14D, 14D, 14D, 14D)),
                Set(TemplatedControl.BorderBrushProperty, Solid(0x14FFFFFF)),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1D, 1D, 1D, 1D)),
                Set(TemplatedControl.BackgroundProperty, Solid(0x0AFFFFFF)),
                Set(TemplatedControl.ForegroundProperty, Solid(0xFFFFFFFF)),
                SetResource(TemplatedControl.FontFamilyProperty, "FontDisplay"),
                Set(TemplatedControl.FontSizeProperty, 32D),
                Set(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("numpad", ":pointerover")),
                Set(ContentPresenter.BackgroundProperty, Solid(0x1AFFFFFF)),
                Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF))));
            // Placed before the numpad-action base style, but it targets the template's presenter
            // rather than the Button, so the two never compete for the same property.
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("numpad-action", ":pointerover")),
                Set(ContentPresenter.BackgroundProperty, Solid(0x1AFFFFFF)),
                SetResource(ContentPresenter.ForegroundProperty, "TextSidebarBrush")));
            rootStyles.Add(CreateStyle(ButtonSelector("numpad-action"),
                Set(Layoutable.WidthProperty, 88D),
                Set(Layoutable.HeightProperty, 88D),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(14D, 14D, 14D, 14D)),
                Set(TemplatedControl.BorderBrushProperty, Solid(0x14FFFFFF)),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1D, 1D, 1D, 1D)),
                Set(TemplatedControl.BackgroundProperty, Solid(0x0AFFFFFF)),
                SetResource(TemplatedControl.ForegroundProperty, "TextSidebarBrush"),
                Set(TemplatedControl.FontSizeProperty, 15D),
                Set(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
            // Has no border setters and uses an accent background, unlike the other two numpad
            // classes.
            rootStyles.Add(CreateStyle(ButtonSelector("numpad-enter"),
                Set(Layoutable.WidthProperty, 88D),
                Set(Layoutable.HeightProperty, 88D),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(14D, 14D, 14D, 14D)),
                SetResource(TemplatedControl.BackgroundProperty, "AccentBrush"),
                Set(TemplatedControl.ForegroundProperty, Solid(0xFFFFFFFF)),
                Set(TemplatedControl.FontSizeProperty, 15D),
                Set(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
            rootStyles.Add(CreateStyle(ContentPresenterOf(ButtonSelector("numpad-enter", ":pointerover")),
                SetResource(ContentPresenter.BackgroundProperty, "AccentHoverBrush"),
                Set(ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFF))));

            // Builds TextBox.form-input directly, since ButtonSelector always starts from Button.
            // VerticalContentAlignment centres the text in the fixed 48-pixel height.
            rootStyles.Add(CreateStyle(Selectors.Class(Selectors.OfType(null, typeof(TextBox)), "form-input"),
                Set(Layoutable.HeightProperty, 48D),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10D, 10D, 10D, 10D)),
                Set(TemplatedControl.BorderBrushProperty, Solid(0x1A000000)),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1D, 1D, 1D, 1D)),
                Set(TemplatedControl.PaddingProperty, new Thickness(16D, 0D, 16D, 0D)),
                Set(TemplatedControl.FontSizeProperty, 15D),
                Set(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                Set(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center)));

            // Padding is zeroed so a 24-point glyph can centre within the 56-pixel square.
            rootStyles.Add(CreateStyle(ButtonSelector("sidebar-btn"),
                Set(Layoutable.WidthProperty, 56D),
                Set(Layoutable.HeightProperty, 56D),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(12D, 12D, 12D, 12D)),
                Set(TemplatedControl.BackgroundProperty, Solid(0x00FFFFFF)),
                SetResource(TemplatedControl.ForegroundProperty, "TextSidebarBrush"),
                Set(TemplatedControl.FontSizeProperty, 24D),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(TemplatedControl.PaddingProperty, new Thickness(0D, 0D, 0D, 0D)),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
            // Unlike ContentPresenterOf this omits the Name step, so every ContentPresenter inside
            // a hovered sidebar-btn template matches, not just PART_ContentPresenter.
            rootStyles.Add(CreateStyle(Selectors.OfType(Selectors.Template(ButtonSelector("sidebar-btn", ":pointerover")), typeof(ContentPresenter)),
                SetResource(ContentPresenter.BackgroundProperty, "BgSidebarHoverBrush"),
                SetResource(ContentPresenter.ForegroundProperty, "TextSidebarBrush")));
            // A standalone class that repeats all sizing. The hover style above matches only
            // buttons that also carry sidebar-btn.
            rootStyles.Add(CreateStyle(ButtonSelector("sidebar-btn-active"),
                Set(Layoutable.WidthProperty, 56D),
                Set(Layoutable.HeightProperty, 56D),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(12D, 12D, 12D, 12D)),
                SetResource(TemplatedControl.BackgroundProperty, "AccentBrush"),
                Set(TemplatedControl.ForegroundProperty, Solid(0xFFFFFFFF)),
                Set(TemplatedControl.FontSizeProperty, 24D),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(TemplatedControl.PaddingProperty, new Thickness(0D, 0D, 0D, 0D)),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
        }

        /// <summary>
        /// Shared base for the primary, danger and success variants. Only the background resource
        /// key varies, while foreground, shape, 52-pixel height and padding are identical across
        /// them.
        /// </summary>
        private static Style FilledButton(string className, string backgroundKey) {
            return CreateStyle(ButtonSelector(className),
                SetResource(TemplatedControl.BackgroundProperty, backgroundKey),
                Set(TemplatedControl.ForegroundProperty, Solid(0xFFFFFFFF)),
                Set(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10D, 10D, 10D, 10D)),
                Set(Layoutable.HeightProperty, 52D),
                Set(TemplatedControl.PaddingProperty, new Thickness(24D, 0D, 24D, 0D)),
                Set(TemplatedControl.FontSizeProperty, 16D),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        }

        /// <summary>
        /// Starts from the Button type and appends each string in order. A leading colon marks a
        /// pseudo-class, so ("tab", "selected", ":pointerover") becomes
        /// Button.tab.selected:pointerover. With no arguments the result matches every Button.
        /// </summary>
        private static Selector ButtonSelector(params string[] classes) {
            Selector selector = Selectors.OfType(null, typeof(Button));
            foreach (string className in classes) {
                selector = Selectors.Class(selector, className);
            }
            return selector;
        }

        /// <summary>
        /// Chains parent, the template combinator, the ContentPresenter type and the name, giving
        /// parent /template/ ContentPresenter#PART_ContentPresenter. It matches nothing if the
        /// button's template has no presenter with that name.
        /// </summary>
        private static Selector ContentPresenterOf(Selector parent) {
            return Selectors.Name(Selectors.OfType(Selectors.Template(parent), typeof(ContentPresenter)), "PART_ContentPresenter");
        }

        /// <summary>
        /// Setters are added in the order given. If two setters in one style target the same
        /// property, the later one is the value that ends up applied. An empty setter list yields a
        /// style that matches but changes nothing.
        /// </summary>
        private static Style CreateStyle(Selector selector, params SetterBase[] setters) {
            Style style = new Style();
            style.Selector = selector;
            foreach (SetterBase setter in setters) {
                style.Add(setter);
            }
            return style;
        }

        /// <summary>
        /// The same value object is handed to every control the style matches, so values passed
        /// here should be immutable, as the brushes from Solid, the Thickness and CornerRadius
        /// structs and the enums are.
        /// </summary>
        private static Setter Set(AvaloniaProperty property, object value) {
            return new Setter(property, value);
        }

        /// <summary>
        /// DynamicResourceExtension looks the key up from the target control's position in the tree
        /// and re-applies the value whenever that resource changes, so brushes and fonts follow
        /// later resource swaps without rebuilding these styles.
        /// </summary>
        private static Setter SetResource(AvaloniaProperty property, string resourceKey) {
            return new Setter(property, new DynamicResourceExtension(resourceKey));
        }

        /// <summary>
        /// The uint is read as 0xAARRGGBB, so the top byte is opacity. A value beginning 0x00 gives
        /// a non-null brush that paints nothing, which still counts for hit testing where a null
        /// background would not.
        /// </summary>
        private static ImmutableSolidColorBrush Solid(uint color) {
            return new ImmutableSolidColorBrush(color);
        }
    }
}
