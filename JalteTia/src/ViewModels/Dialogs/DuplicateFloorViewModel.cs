/*
 * Collects a room-number mapping for copying one floor's room layout onto another floor, and sends
 * it as one DuplicateFloorLayoutCommand through MediatR. The constructor fills the target-floor
 * list and adds one DuplicateRoomRow per source room. SubmitAsync turns the edited rows into a map
 * keyed by source room id and reports failures through ErrorMessage and IsSubmitting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Hotel.Commands;
using JalteTia.Application.Hotel.Queries;

using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>One source room row: its source number + the new number to assign on the target floor.</summary>
public partial class DuplicateRoomRow : ObservableObject
{
    public DuplicateRoomRow(int id, string number, string name)
    {
        SourceRoomId = id;
        SourceNumber = number;
        SourceName = name;
    }

    public int SourceRoomId { get; }
    public string SourceNumber { get; }
    public string SourceName { get; }

    /// <summary>
    /// Starts empty, and a row left blank or whitespace gets no entry in the submitted map.
    /// </summary>
    [ObservableProperty] private string _targetNumber = string.Empty;
}

/// <summary>
/// "Duplicate layout" dialog for a source floor: pick a target floor and edit the proposed room
/// numbers; submits <see cref="DuplicateFloorLayoutCommand"/>.
/// </summary>
public partial class DuplicateFloorViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    private readonly int _cashierId;
    private readonly int _sourceFloorId;

    public DuplicateFloorViewModel(
        IServiceProvider serviceProvider,
        int cashierId,
        int sourceFloorId,
        string sourceFloorName,
        IReadOnlyList<FloorSummary> targetFloors,
        IReadOnlyList<RoomListItem> sourceRooms)
    {
        _serviceProvider = serviceProvider;
        _cashierId = cashierId;
        _sourceFloorId = sourceFloorId;
        Title = $"Duplicate layout from {sourceFloorName}";

        foreach (var f in targetFloors) TargetFloors.Add(f);
        // Selects the first floor, or null when the list is empty, in which case SubmitAsync stops
        // with "Pick a target floor."
        SelectedTargetFloor = TargetFloors.FirstOrDefault();

        foreach (var r in sourceRooms)
            Rows.Add(new DuplicateRoomRow(r.Id, r.Number, r.Name));
    }

    public string Title { get; }
    public ObservableCollection<FloorSummary> TargetFloors { get; } = new();
    public ObservableCollection<DuplicateRoomRow> Rows { get; } = new();

    [ObservableProperty] private FloorSummary? _selectedTargetFloor;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isSubmitting;

    /// <summary>
    /// Returns true only when the command was sent without throwing; on false, ErrorMessage holds
    /// the reason.
    /// </summary>
    public async Task<bool> SubmitAsync()
    {
        ErrorMessage = null;
        if (SelectedTargetFloor is null)
        {
            ErrorMessage = "Pick a target floor.";
            return false;
        }

        // Keys are source room ids mapped to trimmed numbers, e.g. rows (7, " 201 ") and (8, "")
        // give {7: "201"}; a repeated source id keeps the last row's number.
        var map = new Dictionary<int, string>();
        foreach (var row in Rows)
            if (!string.IsNullOrWhiteSpace(row.TargetNumber))
                map[row.SourceRoomId] = row.TargetNumber.Trim();

        IsSubmitting = true;
        try
        {
            // A fresh DI scope is used for each submission, and the using keeps it alive until the
            // awaited Send finishes.
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            await mediator.Send(
                new DuplicateFloorLayoutCommand(_sourceFloorId, SelectedTargetFloor.Id, map, _cashierId));
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the send becomes the visible error rather than reaching the
            // caller.
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            IsSubmitting = false;
        }
    }
}
