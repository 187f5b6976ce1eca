/*
 * Gets the storage provider for file pickers from the desktop main window's top level, returning
 * null when there is no classic desktop lifetime or main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Returns the main window's storage provider.
/// </summary>
internal static class StoragePickerHelper
{
    public static IStorageProvider? GetProvider()
    {
        var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime
            as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

        return mainWindow is null ? null : TopLevel.GetTopLevel(mainWindow)?.StorageProvider;
    }
}
