using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Application.Hotel.Commands;
using JalteTia.ViewModels.Pages;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>
/// Backs the Auto-Arrange dialog. Captures grid parameters as text fields,
/// validates them on submit, then fires
/// <see cref="AutoArrangeFloorCommand"/>. Returns <c>true</c> on success so
/// the host can close its overlay. Errors are shown as inline form-level
/// messages rather than per-field validators.
/// </summary>
public partial class AutoArrangeViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private readonly int _floorId;

    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isSubmitting;

    [ObservableProperty] private string _columnsPerRowText = "5";
    [ObservableProperty] private string _roomWidthText = "80";
    [ObservableProperty] private string _roomHeightText = "60";
    [ObservableProperty] private string _gapText = "10";
    [ObservableProperty] private string _startXText = "20";
    [ObservableProperty] private string _startYText = "20";

    public AutoArrangeViewModel(
        IServiceProvider serviceProvider,
        int cashierId,
        int floorId)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _floorId = floorId;
    }

    /// <summary>
    /// Validates the input fields and applies the grid layout. Returns
    /// <c>true</c> when the floor update succeeded so the host can close
    /// the overlay; <c>false</c> when validation or the handler reported
    /// an error (message stored in <see cref="ErrorMessage"/> for inline
    /// display).
    /// </summary>
    public async Task<bool> SubmitAsync()
    {
        // Clears any earlier error first, so a successful submit leaves no stale message on the
        // form.
        ErrorMessage = null;

        // A count below 1 is rejected here, so the command never receives zero or negative
        // columns.
        if (!int.TryParse(ColumnsPerRowText, out var columnsPerRow) || columnsPerRow < 1)
        {
            ErrorMessage = "Columns per row must be a positive integer.";
            return false;
        }
        if (!HotelPageViewModel.TryParseDecimal(RoomWidthText, out var roomWidth) || roomWidth <= 0m)
        {
            ErrorMessage = "Room width and height must be positive numbers.";
            return false;
        }
        if (!HotelPageViewModel.TryParseDecimal(RoomHeightText, out var roomHeight) || roomHeight <= 0m)
        {
            ErrorMessage = "Room width and height must be positive numbers.";
            return false;
        }
        // Zero is allowed, which places rooms edge to edge.
        if (!HotelPageViewModel.TryParseDecimal(GapText, out var gap) || gap < 0m)
        {
            ErrorMessage = "Gap must be a non-negative number.";
            return false;
        }
        // The start position is only checked for being numeric, so negative coordinates pass.
        if (!HotelPageViewModel.TryParseDecimal(StartXText, out var startX)
            || !HotelPageViewModel.TryParseDecimal(StartYText, out var startY))
        {
            ErrorMessage = "Start position must be numeric.";
            return false;
        }

        // The busy flag is set only after validation passes, so a rejected form never shows as
        // submitting.
        IsSubmitting = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            // Inputs are validated as decimals and converted to double only for the command.
            await mediator.Send(new AutoArrangeFloorCommand(
                FloorId: _floorId,
                ColumnsPerRow: columnsPerRow,
                StartX: (double)startX,
                StartY: (double)startY,
                RoomWidth: (double)roomWidth,
                RoomHeight: (double)roomHeight,
                Gap: (double)gap,
                CashierId: _cashierId));

            return true;
        }
        catch (Exception ex)
        {
            // A handler failure is shown inline and returns false, so the overlay stays open for
            // correction.
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            IsSubmitting = false;
        }
    }
}
