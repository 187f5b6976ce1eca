/*
 * Returns the active country profile, or null when no profile is active.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Settings.Queries;

public record GetActiveCountryProfileQuery : IRequest<CountryProfile?>;

public class GetActiveCountryProfileHandler(IJalteTiaDbContext dbContext) : IRequestHandler<GetActiveCountryProfileQuery, CountryProfile?>
{
    public async Task<CountryProfile?> Handle(GetActiveCountryProfileQuery request, CancellationToken cancellationToken)
    {
        // No ordering is applied, so if several rows were active, any one of them could be
        // returned.
        return await dbContext.CountryProfiles.FirstOrDefaultAsync(p => p.IsActive, cancellationToken);
    }
}
