/*
 * Returns every stored setting as a key-to-value dictionary, read from the injected database
 * context's Settings set when MediatR dispatches the query.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Settings.Queries;

/// <summary>
/// Every stored setting as a key/value dictionary.
/// </summary>
public record GetSettingsQuery : IRequest<Dictionary<string, string>>;

public class GetSettingsHandler : IRequestHandler<GetSettingsQuery, Dictionary<string, string>>
{
    private readonly IJalteTiaDbContext _dbContext;

    public GetSettingsHandler(IJalteTiaDbContext dbContext) => _dbContext = dbContext;

    public async Task<Dictionary<string, string>> Handle(GetSettingsQuery request, CancellationToken cancellationToken)
    {
        // An empty table yields an empty dictionary; two rows with the same key make the call
        // throw.
        return await _dbContext.Settings.ToDictionaryAsync(
            s => s.Key, s => s.Value, cancellationToken);
    }
}
