/*
 * Holds one editable bed entry for a room type: an optional bed type, a count kept as raw text,
 * and a fixed position index.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using JalteTia.Application.Hotel.Catalog.Queries;

namespace JalteTia.ViewModels.Dialogs;

/// <summary>Row ViewModel for one "beds in this room type" entry.</summary>
public partial class BedSlotRowViewModel : ObservableObject
{
    [ObservableProperty] private BedTypeItem? _bedType;
    [ObservableProperty] private string _countText = "1";
    public int Index { get; }

    public BedSlotRowViewModel(int index, BedTypeItem? bedType = null, int count = 1)
    {
        Index = index;
        _bedType = bedType;
        // The count is turned into text using the current culture, so the default of 1 shows as
        // "1".
        _countText = count.ToString();
    }
}
