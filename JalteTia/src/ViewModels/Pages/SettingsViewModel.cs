using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// The settings page: the list of sections on the left and the selected one's editor on the
/// right (SettingsPageView maps each section view model to its view).
/// </summary>
public partial class SettingsViewModel : ObservableObject
{
    public ObservableCollection<ObservableObject> Sections { get; }

    [ObservableProperty] private ObservableObject? _selectedSection;

    public SettingsViewModel(IServiceProvider services, int cashierId)
    {
        Sections =
        [
            new ConnectionSectionViewModel(services, cashierId),
            new LocaleSectionViewModel(services),
            new BusinessRulesSectionViewModel(services),
            new PrinterSectionViewModel(services),
            new KitchenPrinterSectionViewModel(services),
            new EmailSectionViewModel(services),
            new SystemSectionViewModel(services),
            new BrandingSectionViewModel(services),
            new CashiersSectionViewModel(services),
            new FactoryResetSectionViewModel(services),
            new HardwareSectionViewModel(services),
            new LicenseSectionViewModel(services),
            new SyncSectionViewModel(services),
            new BackupSectionViewModel(services),
            new HotelSettingsSectionViewModel(services, cashierId),
            new AboutSectionViewModel(),
        ];
        SelectedSection = Sections[0];
    }
}
