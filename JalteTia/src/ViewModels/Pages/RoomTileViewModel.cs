/*
 * Builds one map tile from a RoomListItem query result. Identity, room type, capacity, beds,
 * amenities, accessibility and shape are fixed at construction. Housekeeping status, position,
 * size, dimming and selection are observable properties, so a bound view updates when they change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Application.Hotel.Queries;
using JalteTia.Domain.Enums;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Display model for one tile on the map.
/// </summary>
public partial class RoomTileViewModel : ObservableObject
{
    public int Id { get; }
    public int FloorId { get; }
    public string Number { get; }
    public string? Name { get; }
    public int RoomTypeId { get; }
    public string RoomTypeName { get; }
    public int Capacity { get; }
    public string BedSummary { get; }
    public IReadOnlyList<string> AmenityIcons { get; }
    public bool IsAccessible { get; }
    public MapShape Shape { get; }

    [ObservableProperty] private HousekeepingStatus _housekeepingStatus;
    [ObservableProperty] private double _positionX;
    [ObservableProperty] private double _positionY;
    [ObservableProperty] private double _width;
    [ObservableProperty] private double _height;
    [ObservableProperty] private bool _isDimmed;
    [ObservableProperty] private bool _isSelected;

    /// <summary>
    /// The caller supplies the dimmed state instead of reading it from the item, and selection
    /// starts false.
    /// </summary>
    public RoomTileViewModel(RoomListItem item, bool isDimmed)
    {
        Id = item.Id; FloorId = item.FloorId; Number = item.Number; Name = item.Name;
        RoomTypeId = item.RoomTypeId; RoomTypeName = item.RoomTypeName;
        Capacity = item.Capacity; BedSummary = item.BedSummary;
        AmenityIcons = item.AmenityIcons; IsAccessible = item.IsAccessible; Shape = item.Shape;
        // The constructor writes these backing fields directly, so building a tile raises no
        // PropertyChanged events.
        _housekeepingStatus = item.HousekeepingStatus;
        _positionX = item.PositionX; _positionY = item.PositionY;
        _width = item.Width; _height = item.Height;
        _isDimmed = isDimmed;
    }
}
