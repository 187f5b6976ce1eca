/*
 * Turns a category button click into a category selection on the page's view model, using the
 * button's integer Tag as the category id.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using JalteTia.Application.Pos.GetPosProductGrid;
using JalteTia.Application.Pos.SearchPosProducts;
using JalteTia.Domain.Inventory.Enums;
using JalteTia.Infrastructure.Persistence;
using JalteTia.ViewModels.Pages;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Views.Pages;

public partial class PosProductGridPageView : UserControl
{
    private void CategoryButton_Click(object? sender, RoutedEventArgs e)
    {
        // Any sender that isn't a button with an int Tag is silently ignored.
        if (sender is not Button button
            || button.Tag is not int categoryId)
            return;

        if (ViewModel is not PosProductGridPageViewModel vm)
            return;

        vm.SetSelectedCategoryCommand.Execute(categoryId);
    }
}
