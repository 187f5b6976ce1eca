using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalteTia.Application.Shifts.Queries;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// Closed shifts, newest first, filtered by the day they closed and paged.
/// </summary>
public partial class ShiftHistoryPageViewModel : ObservableObject
{
    private const int PageSize = 20;

    private readonly IServiceProvider _serviceProvider;

    public ObservableCollection<ShiftHistoryItemDto> Shifts { get; } = new();

    [ObservableProperty] private DateTimeOffset? _filterDateFrom;
    [ObservableProperty] private DateTimeOffset? _filterDateTo;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _statusMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoPrevious), nameof(CanGoNext))]
    private int _currentPage = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private int _totalPages = 1;

    [ObservableProperty] private int _totalCount;

    [ObservableProperty] private ShiftHistoryItemDto? _selectedShift;
    [ObservableProperty] private bool _isDetailVisible;

    public bool CanGoPrevious => CurrentPage > 1;
    public bool CanGoNext => CurrentPage < TotalPages;

    public ShiftHistoryPageViewModel(IServiceProvider serviceProvider, int cashierId)
    {
        // The history lists every cashier's shifts; the id is taken like the other pages'.
        _serviceProvider = serviceProvider;
        Initialization = LoadAsync();
    }

    /// <summary>The first load, started by the constructor (the shell only constructs pages).</summary>
    public Task Initialization { get; }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // The picked days are local; shifts store their close time in UTC.
            var response = await mediator.Send(new GetShiftHistoryQuery(
                FilterDateFrom?.Date.ToUniversalTime(),
                FilterDateTo?.Date.ToUniversalTime(),
                null,
                CurrentPage,
                PageSize));

            Shifts.Clear();
            foreach (var item in response.Items) Shifts.Add(item);
            TotalCount = response.TotalCount;
            TotalPages = Math.Max(1, (response.TotalCount + PageSize - 1) / PageSize);
            StatusMessage = null;
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ApplyFilters()
    {
        CurrentPage = 1;
        await LoadAsync();
    }

    [RelayCommand]
    private async Task ClearFilters()
    {
        FilterDateFrom = null;
        FilterDateTo = null;
        CurrentPage = 1;
        await LoadAsync();
    }

    [RelayCommand]
    private async Task PreviousPage()
    {
        if (!CanGoPrevious) return;
        CurrentPage--;
        await LoadAsync();
    }

    [RelayCommand]
    private async Task NextPage()
    {
        if (!CanGoNext) return;
        CurrentPage++;
        await LoadAsync();
    }

    [RelayCommand]
    private void SelectShift(ShiftHistoryItemDto? item)
    {
        SelectedShift = item;
        IsDetailVisible = item is not null;
    }

    [RelayCommand]
    private void CloseDetail()
    {
        IsDetailVisible = false;
        SelectedShift = null;
    }
}
