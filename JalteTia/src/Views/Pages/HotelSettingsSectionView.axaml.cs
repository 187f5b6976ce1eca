/*
 * Builds in code the row controls for the room type, bed type and amenity lists of a hotel
 * settings page. Each builder lays out a Grid whose star-sized first column shows the item's bound
 * Name, with auto-sized columns after it. The last column holds an Archive button that invokes a
 * command on the list's view model and passes the row's item as the parameter. Bed type rows also
 * show the sleeping capacity between the name and the button.
 */
using System;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using JalteTia.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.Views.Pages;

public partial class HotelSettingsSectionView : UserControl
{
    public HotelSettingsSectionView()
    {
        // Must run before the assignments below, because it creates the named list controls they
        // set templates on.
        InitializeComponent();
        // The rows of the three catalog lists (HotelSettingsSectionView.axaml) come from the builders below.
        RoomTypeList.ItemTemplate = RowTemplate.Of<object>(SettingsPageBuilder.BuildRoomTypeRow);
        BedTypeList.ItemTemplate = RowTemplate.Of<object>(SettingsPageBuilder.BuildBedTypeRow);
        AmenityList.ItemTemplate = RowTemplate.Of<object>(SettingsPageBuilder.BuildAmenityRow);
    }

    private static class SettingsPageBuilder
    {
        // Room type row: name and archive button.
        public static object BuildRoomTypeRow(IServiceProvider serviceProvider)
        {
            var grid = CreateRowGrid(2);
            grid.Children.Add(CreateNameText());
            grid.Children.Add(CreateArchiveButton(1, nameof(HotelSettingsSectionViewModel.ArchiveRoomTypeCommand)));
            return grid;
        }

        // Bed type row: name, sleeping capacity and archive button.
        public static object BuildBedTypeRow(IServiceProvider serviceProvider)
        {
            var grid = CreateRowGrid(3);
            grid.Children.Add(CreateNameText());

            var capacityText = new TextBlock
            {
                FontSize = 11,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(capacityText, 1);
            // With SleepCapacity 2 the text reads "sleeps 2".
            capacityText.Bind(TextBlock.TextProperty, new Binding("SleepCapacity") { StringFormat = "sleeps {0}" });
            // A resource observable rather than a one-time lookup, so the colour follows later
            // theme changes.
            capacityText.Bind(TextBlock.ForegroundProperty, capacityText.GetResourceObservable("TextTertiaryBrush"));
            grid.Children.Add(capacityText);

            // Column 2 is the last of the three columns created above.
            grid.Children.Add(CreateArchiveButton(2, nameof(HotelSettingsSectionViewModel.ArchiveBedTypeCommand)));
            return grid;
        }

        // Amenity row: name and archive button.
        public static object BuildAmenityRow(IServiceProvider serviceProvider)
        {
            var grid = CreateRowGrid(2);
            grid.Children.Add(CreateNameText());
            grid.Children.Add(CreateArchiveButton(1, nameof(HotelSettingsSectionViewModel.ArchiveAmenityCommand)));
            return grid;
        }

        private static Grid CreateRowGrid(int columnCount)
        {
            var columns = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            };
            // Starts at 1 because column 0 is the star column, so columnCount 3 gives star, auto,
            // auto, and any count below 2 gives only the star column.
            for (var i = 1; i < columnCount; i++)
            {
                columns.Add(new ColumnDefinition(GridLength.Auto));
            }

            return new Grid
            {
                ColumnDefinitions = columns,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        private static TextBlock CreateNameText()
        {
            var nameText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(nameText, 0);
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            return nameText;
        }

        private static Button CreateArchiveButton(int column, string commandName)
        {
            var button = new Button
            {
                Content = "Archive",
                Padding = new Thickness(8, 2, 8, 2),
                FontSize = 12
            };
            button.Classes.Add("outline");
            Grid.SetColumn(button, column);
            // A row's DataContext is its item, so the command is read from the enclosing
            // ItemsControl's DataContext, the section view model.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // An empty binding yields the row's own item, which tells the shared command which
            // entry to archive.
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }
    }
}
