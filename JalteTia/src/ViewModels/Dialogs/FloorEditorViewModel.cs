/*
 * Backs a dialog that adds a floor or edits an existing one. The constructor seeds the text fields
 * from an existing summary, and SubmitAsync validates them, then sends an update or a create
 * command through a mediator taken from a fresh DI scope. Validation and command failures are
 * reported through ErrorMessage instead of being thrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Hotel.Commands;
using JalteTia.Application.Hotel.Queries;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

public partial class FloorEditorViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    /// <summary>
    /// Null means a new floor; this picks both the Title and the command that SubmitAsync sends.
    /// </summary>
    private readonly int? _floorId;

    public string Title => _floorId == null ? "Add Floor" : "Edit Floor";

    [ObservableProperty] private string _name = string.Empty;
    /// <summary>
    /// Numbers are held as text so that bad input can be reported by SubmitAsync instead of being
    /// rejected at binding.
    /// </summary>
    [ObservableProperty] private string _sortOrderText = "0";
    [ObservableProperty] private string _elevationText = string.Empty;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isSubmitting;

    public FloorEditorViewModel(
        IServiceProvider serviceProvider,
        int cashierId,
        int? floorId,
        FloorSummary? existing)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _floorId = floorId;

        if (existing != null)
        {
            Name = existing.Name;
            SortOrderText = existing.SortOrder.ToString();
            // A missing elevation shows as an empty box, which SubmitAsync turns back into null.
            ElevationText = existing.Elevation?.ToString() ?? string.Empty;
        }
    }

    public async Task<bool> SubmitAsync()
    {
        // Clears the last error so that a successful retry leaves no stale message.
        ErrorMessage = null;
        if (string.IsNullOrWhiteSpace(Name))
        {
            ErrorMessage = "Name is required.";
            return false;
        }
        // For example, "3" passes, while "-1" or "abc" fails.
        if (!int.TryParse(SortOrderText, out var sortOrder) || sortOrder < 0)
        {
            ErrorMessage = "Sort order must be a non-negative integer.";
            return false;
        }
        int? elevation = null;
        // Elevation is optional and, unlike sort order, may be negative.
        if (!string.IsNullOrWhiteSpace(ElevationText))
        {
            if (!int.TryParse(ElevationText, out var parsed))
            {
                ErrorMessage = "Elevation must be an integer.";
                return false;
            }
            elevation = parsed;
        }

        IsSubmitting = true;
        try
        {
            // Each submission gets its own scope, so scoped services are fresh and are disposed
            // when the method returns.
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            if (_floorId != null)
            {
                await mediator.Send(new UpdateFloorCommand(
                    _floorId.Value, Name.Trim(), sortOrder, elevation, _cashierId));
            }
            else
            {
                await mediator.Send(new CreateFloorCommand(
                    Name.Trim(), sortOrder, elevation, _cashierId));
            }
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the command ends here, and returning false reports the failure to
            // the caller.
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            // Runs on success, on validation-free failure and on exception alike.
            IsSubmitting = false;
        }
    }
}
