using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JalteTia.Views.Pages;

public partial class BackupSectionView : UserControl
{
    public BackupSectionView() => Content = SettingsPageBuilder.BuildSettingsPage(null!);

    private partial class SettingsPageBuilder
    {
        /// <summary>
        /// Builds the backup section as one vertical stack: header, the three cards, then a shared
        /// status line. Every Binding resolves against the inherited DataContext, so that object
        /// must expose these property and command names. Fonts and brushes use DynamicResource so
        /// they follow theme switches at runtime. The status line is hidden while
        /// StatusMessage is null or empty, so an empty message takes up no space.
        /// </summary>
        public static object BuildSettingsPage(IServiceProvider serviceProvider) =>
            new StackPanel { Spacing=20, Children =
            {
                // Header
                new TextBlock { Text="Backup", FontSize=22, FontWeight=FontWeight.Bold,
                                [!TextBlock.FontFamilyProperty]=new DynamicResourceExtension("FontDisplay") },
                new TextBlock { Text="Export and restore encrypted database backups.",
                                [!TextBlock.ForegroundProperty]=new DynamicResourceExtension("TextSecondaryBrush") },

                BackupManualCard(),
                BackupCloudCard(),
                BackupRestoreCard(),

                // Status
                new TextBlock { [!TextBlock.TextProperty]=new Binding("StatusMessage"),
                    [!TextBlock.ForegroundProperty]=new DynamicResourceExtension("AccentBrush"),
                    FontWeight=FontWeight.Bold,
                    TextWrapping=TextWrapping.Wrap,
                    [!TextBlock.IsVisibleProperty]=new Binding("StatusMessage") { Converter=StringConverters.IsNotNullOrEmpty } }
            }
        };
    }

    /// <summary>
    /// Manual backup card. The folder box is read-only, so BackupPath changes only through
    /// BrowseBackupFolderCommand. Its watermark is a hint and is never used as a default path. The
    /// grid keeps an 8 px gap between the stretching box and the auto-sized button. Export is
    /// disabled while IsWorking is true through the "!" negation binding. Browse is not gated
    /// by IsWorking.
    /// </summary>
    private static Border BackupManualCard() => new Border { [!Border.BackgroundProperty]=new DynamicResourceExtension("BgCardBrush"), CornerRadius=new Avalonia.CornerRadius(12), Padding=new Avalonia.Thickness(20),
                Child=new StackPanel { Spacing=10, Children=
                {
                    new TextBlock { Text="Manual Backup", FontSize=16, FontWeight=FontWeight.Bold },

                    // Folder selection
                    new StackPanel { Spacing=6, Children=
                    {
                        new TextBlock { Text="Backup folder", FontSize=14, FontWeight=FontWeight.Bold,
                                        [!TextBlock.ForegroundProperty]=new DynamicResourceExtension("TextSecondaryBrush") },
                        new Grid {
                            ColumnDefinitions=new ColumnDefinitions { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(8,GridUnitType.Pixel)), new ColumnDefinition(GridLength.Auto) },
                            Children=
                            {
                                new TextBox { [Grid.ColumnProperty]=0, Classes={"form-input"},
                                              [!TextBox.TextProperty]=new Binding("BackupPath"),
                                              Watermark="C:\\Backups\\AlleLix POS", IsReadOnly=true },
                                new Button {
                                    [Grid.ColumnProperty]=2, Classes={"outline"},
                                    Content="Browse...",
                                    [!Button.CommandProperty]=new Binding("BrowseBackupFolderCommand"),
                                    Width=120
                                }
                            }
                        }
                    }},

                    // Export button
                    new Button {
                        Classes={"primary"},
                        Content="Export Backup Now",
                        [!Button.CommandProperty]=new Binding("ExportBackupCommand"),
                        [!Button.IsEnabledProperty]=new Binding("!IsWorking"),
                        Width=220
                    },

                    // Last backup
                    new TextBlock { [!TextBlock.TextProperty]=new Binding("LastBackupInfo"),
                        [!TextBlock.ForegroundProperty]=new DynamicResourceExtension("TextSecondaryBrush") },
                }}};

    /// <summary>
    /// Cloud sync card. The auto-upload checkbox and Upload Now are enabled only while
    /// IsSyncActivated is true. A disabled checkbox still shows its bound value. Neither
    /// control is gated by IsWorking. The last-sync line is hidden when its text is null or
    /// empty.
    /// </summary>
    private static Border BackupCloudCard() => new Border { [!Border.BackgroundProperty]=new DynamicResourceExtension("BgCardBrush"), CornerRadius=new Avalonia.CornerRadius(12), Padding=new Avalonia.Thickness(20),
                Child=new StackPanel { Spacing=10, Children=
                {
                    new TextBlock { Text="Cloud Backup (Sync)", FontSize=16, FontWeight=FontWeight.Bold },

                    new TextBlock { [!TextBlock.TextProperty]=new Binding("SyncStatusText"),
                        [!TextBlock.ForegroundProperty]=new DynamicResourceExtension("TextSecondaryBrush"),
                        TextWrapping=TextWrapping.Wrap },

                    new CheckBox {
                        Content="Upload a backup automatically when a shift is closed",
                        [!CheckBox.IsCheckedProperty]=new Binding("AutoUploadOnShiftClose"),
                        [!CheckBox.IsEnabledProperty]=new Binding("IsSyncActivated")
                    },

                    new Button {
                        Classes={"primary"},
                        Content="Upload Now",
                        [!Button.CommandProperty]=new Binding("UploadToSyncCommand"),
                        [!Button.IsEnabledProperty]=new Binding("IsSyncActivated"),
                        Width=180
                    },

                    new TextBlock { [!TextBlock.TextProperty]=new Binding("LastSyncBackupInfo"),
                        [!TextBlock.ForegroundProperty]=new DynamicResourceExtension("TextSecondaryBrush"),
                        TextWrapping=TextWrapping.Wrap,
                        [!TextBlock.IsVisibleProperty]=new Binding("LastSyncBackupInfo") { Converter=StringConverters.IsNotNullOrEmpty } },
                }}};

    /// <summary>
    /// Restore card. The view never checks the confirmation phrase: the typed text goes to
    /// ConfirmationPhrase through the TextBox's default two-way Text binding, and the Restore
    /// button's IsEnabled depends only on IsWorking. Any check that the word is RESTORE has
    /// to stay behind RestoreBackupCommand. The file path box is read-only, so
    /// RestoreBackupFilePath changes only through the Browse command. "No file selected" is a
    /// watermark, shown only while the bound text is empty. It is never a value. The warning colour
    /// is a fixed ARGB brush rather than a DynamicResource, so unlike the rest of the page it
    /// ignores theme changes.
    /// </summary>
    private static Border BackupRestoreCard() => new Border { [!Border.BackgroundProperty]=new DynamicResourceExtension("BgCardBrush"), CornerRadius=new Avalonia.CornerRadius(12), Padding=new Avalonia.Thickness(20),
                Child=new StackPanel { Spacing=10, Children=
                {
                    new TextBlock { Text="Restore Backup", FontSize=16, FontWeight=FontWeight.Bold },

                    new TextBlock { Text="Restoring will replace ALL current data and restart the app.",
                        Foreground=new ImmutableSolidColorBrush(0xFFD97706),
                        FontWeight=FontWeight.Bold,
                        TextWrapping=TextWrapping.Wrap },

                    // File selection
                    new StackPanel { Spacing=6, Children=
                    {
                        new TextBlock { Text="Backup file", FontSize=14, FontWeight=FontWeight.Bold,
                                        [!TextBlock.ForegroundProperty]=new DynamicResourceExtension("TextSecondaryBrush") },
                        new Grid {
                            ColumnDefinitions=new ColumnDefinitions { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(8,GridUnitType.Pixel)), new ColumnDefinition(GridLength.Auto) },
                            Children=
                            {
                                new TextBox { [Grid.ColumnProperty]=0, Classes={"form-input"},
                                              [!TextBox.TextProperty]=new Binding("RestoreBackupFilePath"),
                                              Watermark="No file selected", IsReadOnly=true },
                                new Button {
                                    [Grid.ColumnProperty]=2, Classes={"outline"},
                                    Content="Browse...",
                                    [!Button.CommandProperty]=new Binding("BrowseRestoreFileCommand"),
                                    Width=120
                                }
                            }
                        }
                    }},

                    // Confirmation
                    new StackPanel { Spacing=6, Children=
                    {
                        new TextBlock { Text="Type RESTORE to confirm", FontSize=14, FontWeight=FontWeight.Bold,
                                        [!TextBlock.ForegroundProperty]=new DynamicResourceExtension("TextSecondaryBrush") },
                        new TextBox { Classes={"form-input"},
                                      [!TextBox.TextProperty]=new Binding("ConfirmationPhrase"),
                                      Width=260, HorizontalAlignment=HorizontalAlignment.Left }
                    }},

                    new Button {
                        Classes={"primary"},
                        Content="Restore",
                        [!Button.CommandProperty]=new Binding("RestoreBackupCommand"),
                        [!Button.IsEnabledProperty]=new Binding("!IsWorking"),
                        Width=160
                    },
                }}};
}
