/*
 * Shows a save-file dialog through the storage provider of the desktop main window and writes a
 * byte array to the chosen file. It returns that file's name, or null when there is no desktop
 * main window, no top level, or the user cancels the dialog.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace JalteTia.Services;

/// <summary>
/// Saves PDF bytes via the OS save-file dialog.
/// </summary>
public static class PdfFileSaver
{
    public static async Task<string?> SaveAsync(byte[] bytes, string suggestedFileName)
    {
        if (Avalonia.Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime classic
            || classic.MainWindow is null)
        {
            return null;
        }

        var topLevel = TopLevel.GetTopLevel(classic.MainWindow);
        if (topLevel is null)
            return null;

        var provider = topLevel.StorageProvider;
        var options = new FilePickerSaveOptions
        {
            Title = "Save PDF",
            SuggestedFileName = suggestedFileName,
            DefaultExtension = "pdf",
            FileTypeChoices =
            [
                new FilePickerFileType("PDF") { Patterns = ["*.pdf"] }
            ]
        };

        IStorageFile? file = await provider.SaveFilePickerAsync(options);
        if (file is null)
            return null;

        // The `await using` disposes the stream asynchronously when the method returns, after the
        // write has finished.
        await using Stream stream = await file.OpenWriteAsync();
        await stream.WriteAsync(bytes);
        // Only the storage item's name is returned, not a full path, so callers can show it but
        // should not rely on it to reopen the file.
        return file.Name;
    }
}
