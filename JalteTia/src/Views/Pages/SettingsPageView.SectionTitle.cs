/*
 * Builds a TextBlock whose text and foreground come from bindings resolved against its inherited
 * data context, and returns it as an object.
 */
namespace JalteTia.Views.Pages
{
    using global::System;
    using global::Avalonia.Controls;
    using global::Avalonia.Data;
    using global::JalteTia.Converters;

    /// <summary>
    /// SettingsPageView
    /// </summary>
    public partial class SettingsPageView : global::Avalonia.Controls.UserControl
    {
        class SettingsPageBuilder
        {
            public static object Build(global::System.IServiceProvider serviceProvider)
            {
                var textBlock = new TextBlock();
                // With no source set, the "SectionTitle" path resolves on whatever DataContext the
                // block receives.
                textBlock.Bind(TextBlock.TextProperty, new Binding("SectionTitle"));
                // The converter turns the IsDanger value into the foreground value.
                textBlock.Bind(TextBlock.ForegroundProperty, new Binding("IsDanger")
                {
                    Converter = DangerTextConverter.Instance
                });
                return textBlock;
            }
        }
    }
}
