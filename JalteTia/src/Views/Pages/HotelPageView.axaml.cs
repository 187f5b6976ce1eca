using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using JalteTia.ViewModels.Pages;

namespace JalteTia.Views.Pages;

/// <summary>
/// The hotel page. Pressing a tile selects its room; dragging it moves the room on the map and
/// stores the new place when it is let go.
/// </summary>
public partial class HotelPageView : UserControl
{
    private RoomTileViewModel? _dragTile;
    private Point _dragStart;
    private (double X, double Y) _tileStart;
    private bool _moved;

    public HotelPageView()
    {
        InitializeComponent();
    }

    private void OnTilePressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control { DataContext: RoomTileViewModel tile } control || DataContext is not HotelPageViewModel page)
            return;
        page.SelectRoomCommand.Execute(tile);
        _dragTile = tile;
        _dragStart = e.GetPosition(Map);
        _tileStart = (tile.PositionX, tile.PositionY);
        _moved = false;
        e.Pointer.Capture(control);
    }

    private void OnTileMoved(object? sender, PointerEventArgs e)
    {
        if (_dragTile is null)
            return;
        var delta = e.GetPosition(Map) - _dragStart;
        if (!_moved && Math.Abs(delta.X) < 4 && Math.Abs(delta.Y) < 4)
            return;
        _moved = true;
        _dragTile.PositionX = Math.Max(0, Math.Round(_tileStart.X + delta.X));
        _dragTile.PositionY = Math.Max(0, Math.Round(_tileStart.Y + delta.Y));
    }

    private async void OnTileReleased(object? sender, PointerReleasedEventArgs e)
    {
        var tile = _dragTile;
        _dragTile = null;
        e.Pointer.Capture(null);
        if (tile is null || !_moved || DataContext is not HotelPageViewModel page)
            return;
        if (!await page.MoveRoomAsync(tile, tile.PositionX, tile.PositionY))
            (tile.PositionX, tile.PositionY) = _tileStart;
    }
}
