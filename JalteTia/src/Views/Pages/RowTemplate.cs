using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace JalteTia.Views.Pages;

/// <summary>
/// A page's row builder as a list's item template. The builders do not use their service
/// provider, so they get none.
/// </summary>
internal static class RowTemplate
{
    public static IDataTemplate Of<T>(Func<IServiceProvider, object> build) =>
        new FuncDataTemplate<T>((_, _) => (Control)build(null!));
}
