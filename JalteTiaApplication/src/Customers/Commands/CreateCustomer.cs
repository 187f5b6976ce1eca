/*
 * Creates a customer record, first checking that the name is 2–200 characters and that any given
 * tax ID is not blank and not already used. The handler trims the input and saves the customer
 * locally. Only in "hybrid" operation mode with an agent URL configured does it then push the
 * customer through the sync client. After a push that returns a result, it marks the customer as
 * synced and saves again. The response carries the agent's duplicate flag.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using JalteTia.Domain.Exceptions;
using JalteTia.Application.Sync;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Customers.Commands;

public class CreateCustomerValidator : AbstractValidator<CreateCustomerCommand>
{
    public CreateCustomerValidator(IJalteTiaDbContext dbContext)
    {
        RuleFor(x => x.Name).NotEmpty().WithMessage("Customer name is required")
            .Length(2, 200).WithMessage("Customer name must be between 2 and 200 characters");
        // A TaxId that is given but blank fails here, while a null TaxId skips both TaxId rules.
        RuleFor(x => x.TaxId).NotEmpty().WithMessage("Tax ID is required")
            .When(x => x.TaxId != null);
        RuleFor(x => x.TaxId).MustAsync(async (tin, ct) =>
        {
            // Blank values are already reported by the NotEmpty rule, so the database query is
            // skipped.
            if (string.IsNullOrWhiteSpace(tin)) return true;
            // The lookup uses the trimmed value, matching how the handler stores it, so " 123 " is
            // checked as "123".
            return !await dbContext.Customers.AnyAsync(c => c.TaxId == tin.Trim(), ct);
        }).WithMessage("A customer with this Tax ID already exists").When(x => x.TaxId != null);
    }
}

public class CreateCustomerHandler : IRequestHandler<CreateCustomerCommand, CreateCustomerResponse>
{
    private readonly IJalteTiaDbContext _dbContext;
    private readonly ISyncApiClient _syncApiClient;
    private readonly ISettingsService _settingsService;

    public CreateCustomerHandler(IJalteTiaDbContext dbContext, ISyncApiClient syncApiClient, ISettingsService settingsService)
    {
        _dbContext = dbContext;
        _syncApiClient = syncApiClient;
        _settingsService = settingsService;
    }

    public async Task<CreateCustomerResponse> Handle(CreateCustomerCommand command, CancellationToken cancellationToken)
    {
        // One timestamp is shared so CreatedAt and UpdatedAt start out equal.
        var now = DateTime.UtcNow;

        // A blank TaxId or BusinessId is stored as null, while the other text fields are only
        // trimmed, so a blank Email is kept as an empty string.
        var entity = new Customer
        {
            Name = command.Name.Trim(),
            TaxId = string.IsNullOrWhiteSpace(command.TaxId) ? null : command.TaxId.Trim(),
            BusinessId = string.IsNullOrWhiteSpace(command.BusinessId) ? null : command.BusinessId.Trim(),
            CustomerType = command.CustomerType,
            Address = command.Address?.Trim(),
            City = command.City?.Trim(),
            Email = command.Email?.Trim(),
            Phone = command.Phone?.Trim(),
            Notes = command.Notes?.Trim(),
            CreatedAt = now,
            UpdatedAt = now
        };

        _dbContext.Customers.Add(entity);
        // Saving before the push keeps the customer locally even when the push is skipped or
        // returns null.
        await _dbContext.SaveChangesAsync(cancellationToken);

        bool wasDuplicate = false;

        // Push to server via local agent
        var mode = await _settingsService.GetAsync("POS.OperationMode", "online") ?? "online";
        // A missing or null mode counts as "online", which never pushes.
        if (string.Equals(mode, "hybrid", StringComparison.OrdinalIgnoreCase))
        {
            var agentUrl = await _settingsService.GetAsync("POS.AgentUrl", null);
            if (!string.IsNullOrWhiteSpace(agentUrl))
            {
                var pushResult = await _syncApiClient.PushCustomerAsync(agentUrl,
                    new SyncPushCustomerRequest(entity.Name, entity.TaxId, entity.BusinessId,
                        entity.CustomerType.ToString(), entity.Address, entity.City, entity.Email, entity.Phone),
                    cancellationToken);

                // A null result leaves SyncedAt unset and wasDuplicate false.
                if (pushResult != null)
                {
                    entity.SyncedAt = DateTime.UtcNow;
                    wasDuplicate = pushResult.IsDuplicate;
                    await _dbContext.SaveChangesAsync(cancellationToken);
                }
            }
        }

        return new CreateCustomerResponse(entity.Id, entity.Name, wasDuplicate);
    }
}
