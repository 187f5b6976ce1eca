/*
 * Backs a customer list page with search and type tabs, plus an add/edit form, sending queries and
 * commands through MediatR resolved from a new DI scope for each operation. The list is reloaded
 * on construction, on any change to SearchTerm or SelectedTab, and after a successful save, and a
 * version counter lets only the newest load fill Customers. ShowAddForm or ShowEditForm fills the
 * Form* fields and type flags and shows the form. SaveCustomer then validates, sends a create or
 * an update depending on EditingCustomerId, and on success hides the form and reloads. Failures go
 * to FormErrorMessage and successes to StatusMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using JalteTia.Application.Customers.Commands;
using JalteTia.Application.Customers.Queries;
using JalteTia.Domain.Enums;

namespace JalteTia.ViewModels.Pages;

public partial class CustomerManagementPageViewModel : ObservableObject
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Each load increments this before its await and compares afterwards. For example, typing "a"
    /// then "ab" starts loads 1 and 2; if load 1 finishes last, 1 != 2, so its results are dropped.
    /// </summary>
    private int _loadVersion;

    [ObservableProperty]
    private string _statusMessage;

    [ObservableProperty]
    private bool _isFormVisible;

    [ObservableProperty]
    private int? _editingCustomerId;

    [ObservableProperty]
    private string _formErrorMessage;

    [ObservableProperty]
    private bool _isIndividualType;

    public ObservableCollection<CustomerDto> Customers { get; } = new();

    [ObservableProperty]
    private string _searchTerm = string.Empty;

    [ObservableProperty]
    private string _selectedTab = "All";

    [ObservableProperty]
    private string _formName = string.Empty;

    [ObservableProperty]
    private string _formTaxId = string.Empty;

    [ObservableProperty]
    private string _formBusinessId = string.Empty;

    [ObservableProperty]
    private bool _isBusinessType = true;

    [ObservableProperty]
    private string _formAddress = string.Empty;

    [ObservableProperty]
    private string _formCity = string.Empty;

    [ObservableProperty]
    private string _formEmail = string.Empty;

    [ObservableProperty]
    private string _formPhone = string.Empty;

    [ObservableProperty]
    private string _formNotes = string.Empty;

    public CustomerManagementPageViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // The task is discarded, so the list fills after the constructor has returned.
        _ = LoadCustomersAsync();
    }

    private async Task LoadCustomersAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        // Any tab value other than "Business" or "Individual", including the default "All", gives
        // null, so no type filter is applied.
        CustomerType? type = SelectedTab switch
        {
            "Business" => CustomerType.Business,
            "Individual" => CustomerType.Individual,
            _ => null
        };

        // The counter is captured before the await so a later load can be detected once the
        // results arrive.
        var version = ++_loadVersion;
        // A blank or whitespace-only search term is sent as null rather than as text.
        var query = new GetCustomersQuery(string.IsNullOrWhiteSpace(SearchTerm) ? null : SearchTerm, type, 1, 50);
        var results = await mediator.Send(query);

        // A newer load has started since this one; its results take precedence.
        if (version != _loadVersion)
            return;

        // Clearing happens only after the version check, so stale results never replace the list.
        Customers.Clear();
        foreach (var c in results)
            Customers.Add(c);
    }

    [RelayCommand]
    private void SelectTab(string tab) => SelectedTab = tab;

    /// <summary>
    /// The two flags are kept mutually exclusive; SaveCustomer reads only IsBusinessType.
    /// </summary>
    [RelayCommand]
    private void SetBusinessType()
    {
        IsBusinessType = true;
        IsIndividualType = false;
    }

    [RelayCommand]
    private void SetIndividualType()
    {
        IsBusinessType = false;
        IsIndividualType = true;
    }

    [RelayCommand]
    private void ShowAddForm()
    {
        // A null id puts SaveCustomer in create mode.
        EditingCustomerId = null;
        FormName = string.Empty;
        FormTaxId = string.Empty;
        FormBusinessId = string.Empty;
        IsBusinessType = true;
        IsIndividualType = false;
        FormAddress = string.Empty;
        FormCity = string.Empty;
        FormEmail = string.Empty;
        FormPhone = string.Empty;
        FormNotes = string.Empty;
        FormErrorMessage = null;
        IsFormVisible = true;
    }

    [RelayCommand]
    private void ShowEditForm(CustomerDto customer)
    {
        EditingCustomerId = customer.Id;
        FormName = customer.Name;
        FormTaxId = customer.TaxId ?? string.Empty;
        FormBusinessId = customer.BusinessId ?? string.Empty;
        // If the type is neither Business nor Individual, both flags become false and a save would
        // send Individual, because IsBusinessType is false.
        IsBusinessType = customer.CustomerType == CustomerType.Business;
        IsIndividualType = customer.CustomerType == CustomerType.Individual;
        FormAddress = customer.Address ?? string.Empty;
        FormCity = customer.City ?? string.Empty;
        FormEmail = customer.Email ?? string.Empty;
        FormPhone = customer.Phone ?? string.Empty;
        FormNotes = customer.Notes ?? string.Empty;
        FormErrorMessage = null;
        IsFormVisible = true;
    }

    [RelayCommand]
    private void CancelForm() => IsFormVisible = false;

    [RelayCommand]
    private async Task SaveCustomer()
    {
        // Clears any error left over from an earlier attempt before validating again.
        FormErrorMessage = null;
        var customerType = IsBusinessType ? CustomerType.Business : CustomerType.Individual;

        // Frontend-first validation
        if (string.IsNullOrWhiteSpace(FormName) || FormName.Trim().Length < 2)
        {
            // The length is checked after trimming, so " a " becomes "a", which has length 1 and
            // is rejected.
            FormErrorMessage = "Name is required (at least 2 characters)";
            return;
        }

        // TIN is required only for Business; an Individual may leave it blank.
        if (customerType == CustomerType.Business && string.IsNullOrWhiteSpace(FormTaxId))
        {
            FormErrorMessage = "TIN is required for business customers";
            return;
        }

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            // Whether an id is present picks update versus create.
            if (EditingCustomerId.HasValue)
            {
                // Name is already known to be non-blank, so it is only trimmed. Each optional
                // field is sent as null when blank and trimmed otherwise.
                var cmd = new UpdateCustomerCommand(
                    EditingCustomerId.Value,
                    FormName.Trim(),
                    string.IsNullOrWhiteSpace(FormTaxId) ? null : FormTaxId.Trim(),
                    string.IsNullOrWhiteSpace(FormBusinessId) ? null : FormBusinessId.Trim(),
                    customerType,
                    string.IsNullOrWhiteSpace(FormAddress) ? null : FormAddress.Trim(),
                    string.IsNullOrWhiteSpace(FormCity) ? null : FormCity.Trim(),
                    string.IsNullOrWhiteSpace(FormEmail) ? null : FormEmail.Trim(),
                    string.IsNullOrWhiteSpace(FormPhone) ? null : FormPhone.Trim(),
                    string.IsNullOrWhiteSpace(FormNotes) ? null : FormNotes.Trim()
                );
                await mediator.Send(cmd);
                StatusMessage = "Customer updated";
            }
            else
            {
                var cmd = new CreateCustomerCommand(
                    FormName.Trim(),
                    string.IsNullOrWhiteSpace(FormTaxId) ? null : FormTaxId.Trim(),
                    string.IsNullOrWhiteSpace(FormBusinessId) ? null : FormBusinessId.Trim(),
                    customerType,
                    string.IsNullOrWhiteSpace(FormAddress) ? null : FormAddress.Trim(),
                    string.IsNullOrWhiteSpace(FormCity) ? null : FormCity.Trim(),
                    string.IsNullOrWhiteSpace(FormEmail) ? null : FormEmail.Trim(),
                    string.IsNullOrWhiteSpace(FormPhone) ? null : FormPhone.Trim(),
                    string.IsNullOrWhiteSpace(FormNotes) ? null : FormNotes.Trim()
                );
                await mediator.Send(cmd);
                StatusMessage = "Customer created";
            }

            // Reached only if the command did not throw; on failure the form stays open and shows
            // the error instead.
            IsFormVisible = false;
            await LoadCustomersAsync();
        }
        catch (FluentValidation.ValidationException vex)
        {
            // Shows the first validation error message, falling back to the exception message when
            // the Errors list is empty.
            FormErrorMessage = vex.Errors.FirstOrDefault()?.ErrorMessage ?? vex.Message;
        }
        catch (Exception ex)
        {
            FormErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// The generated property setters call these hooks only when the value actually changes. Each
    /// keystroke starts a new load, and _loadVersion keeps only the newest result.
    /// </summary>
    partial void OnSearchTermChanged(string value) => _ = LoadCustomersAsync();
    partial void OnSelectedTabChanged(string value) => _ = LoadCustomersAsync();
}
