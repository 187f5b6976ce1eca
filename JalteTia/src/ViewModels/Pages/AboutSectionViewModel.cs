using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace JalteTia.ViewModels.Pages;

/// <summary>Product, version and maker, read from the program's assembly.</summary>
public partial class AboutSectionViewModel : ObservableObject
{
    private static readonly Assembly Program = typeof(AboutSectionViewModel).Assembly;

    public string DisplayName => "About";

    public string ProductName { get; } = Program.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "JalteTia";
    public string Version { get; } = Program.GetName().Version?.ToString(3) ?? "—";
    public string Manufacturer { get; } = Program.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "—";
    public string Website { get; } = "—";
    public string Contact { get; } = "—";
    public string BuildVersion { get; } =
        Program.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "—";

    [ObservableProperty] private bool _isCheckingForUpdates;
    [ObservableProperty] private string? _updateStatus;

    /// <summary>There is no update server; the check says so.</summary>
    [RelayCommand]
    private void CheckForUpdates() => UpdateStatus = "No update service is configured for this installation.";
}
