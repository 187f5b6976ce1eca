/*
 * Stores the property kind as a single settings row, inserting the row when absent and overwriting
 * it otherwise. The previous value is parsed first so the handler can tell whether a kind is being
 * set for the first time. Only in that case is the hotel catalog seeder run, before saving. The
 * change is then saved and audited with old and new kinds.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using JalteTia.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Commands;

public sealed record SetPropertyKindCommand(PropertyKind? Kind, int CashierId) : IRequest<Unit>;

public sealed class SetPropertyKindHandler : IRequestHandler<SetPropertyKindCommand, Unit>
{
    private readonly IJalteTiaDbContext _db;
    private readonly IHotelCatalogSeeder _seeder;
    private readonly IAuditLogger _audit;

    public SetPropertyKindHandler(IJalteTiaDbContext db, IHotelCatalogSeeder seeder, IAuditLogger audit)
    {
        _db = db;
        _seeder = seeder;
        _audit = audit;
    }

    public async Task<Unit> Handle(SetPropertyKindCommand c, CancellationToken ct)
    {
        var existing = await _db.Settings.FirstOrDefaultAsync(s => s.Key == SettingKeys.PropertyKind, ct);
        // A missing row, a null value or an unparseable value all count as "no previous kind".
        var oldKind = Enum.TryParse<PropertyKind>(existing?.Value, out var ok) ? ok : (PropertyKind?)null;

        // A null Kind is stored as a null value, which clears the setting but keeps the row.
        var serialized = c.Kind?.ToString();
        if (existing is null) _db.Settings.Add(new Setting { Key = SettingKeys.PropertyKind, Value = serialized });
        else existing.Value = serialized;

        // Seeding runs only on the unset-to-set transition; switching between kinds or clearing
        // one does not reseed.
        if (oldKind is null && c.Kind is not null)
            await _seeder.SeedIfNeededAsync(ct);

        // The audit entry is written only after the save returns.
        await _db.SaveChangesAsync(ct);
        await _audit.LogAsync(c.CashierId, "HotelPropertyType", "Command",
            SettingKeys.PropertyKind, oldKind, c.Kind);
        return Unit.Value;
    }
}
