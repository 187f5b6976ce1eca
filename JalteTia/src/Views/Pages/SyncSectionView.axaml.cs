/*
 * Backs a user control that adds no behaviour beyond its markup.
 */
using Avalonia.Controls;

namespace JalteTia.Views.Pages;

/// <summary>Interaction logic for SyncSectionView.axaml</summary>
public partial class SyncSectionView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the paired markup and builds the control's visual tree.
    /// </summary>
    public SyncSectionView() { InitializeComponent(); }
}
