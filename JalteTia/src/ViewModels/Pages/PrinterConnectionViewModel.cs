using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace JalteTia.ViewModels.Pages;

/// <summary>
/// One printer connection as PrinterConnectionView edits it: the method ("Windows", "USB" or
/// "Network") and the printer name, serial port or IP:port that goes with it.
/// </summary>
public partial class PrinterConnectionViewModel : ObservableObject
{
    public ObservableCollection<string> ConnectionMethods { get; } = ["Windows", "USB", "Network"];
    public ObservableCollection<string> InstalledPrinters { get; } = [];
    public ObservableCollection<string> SerialPorts { get; } = [];

    [ObservableProperty] private string _selectedConnectionMethod = "Network";
    [ObservableProperty] private string? _selectedPrinter;
    [ObservableProperty] private string? _selectedSerialPort;
    [ObservableProperty] private string _networkAddress = string.Empty;

    public PrinterConnectionViewModel() => RefreshDevices();

    /// <summary>The stored connection type: the selected method.</summary>
    public string ConnectionType => SelectedConnectionMethod;

    /// <summary>The stored address: the field of the selected method.</summary>
    public string Address => SelectedConnectionMethod switch
    {
        "Windows" => SelectedPrinter ?? string.Empty,
        "USB" => SelectedSerialPort ?? string.Empty,
        _ => NetworkAddress
    };

    public bool IsWindows => SelectedConnectionMethod == "Windows";

    /// <summary>Shows a stored connection; an unknown type is taken as Network.</summary>
    public void Init(string type, string address)
    {
        SelectedConnectionMethod = ConnectionMethods.Contains(type) ? type : "Network";
        switch (SelectedConnectionMethod)
        {
            case "Windows":
                if (address.Length > 0 && !InstalledPrinters.Contains(address)) InstalledPrinters.Add(address);
                SelectedPrinter = address;
                break;
            case "USB":
                if (address.Length > 0 && !SerialPorts.Contains(address)) SerialPorts.Add(address);
                SelectedSerialPort = address;
                break;
            default:
                NetworkAddress = address;
                break;
        }
    }

    [RelayCommand]
    private void RefreshDevices()
    {
        var printer = SelectedPrinter;
        var port = SelectedSerialPort;
        InstalledPrinters.Clear();
        // The printer list needs the Windows print spooler; elsewhere it stays empty.
        if (OperatingSystem.IsWindowsVersionAtLeast(6, 1))
        {
            try
            {
                foreach (string name in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    InstalledPrinters.Add(name);
            }
            catch (Exception) { }
        }

        SerialPorts.Clear();
        try
        {
            foreach (var name in SerialPort.GetPortNames())
                SerialPorts.Add(name);
        }
        catch (Exception) { }

        // A chosen printer or port that is not attached now stays listed and selected.
        if (!string.IsNullOrEmpty(printer) && !InstalledPrinters.Contains(printer)) InstalledPrinters.Add(printer);
        if (!string.IsNullOrEmpty(port) && !SerialPorts.Contains(port)) SerialPorts.Add(port);
        SelectedPrinter = printer;
        SelectedSerialPort = port;
    }
}
