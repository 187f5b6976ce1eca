/*
 * Resolves the property's kind and display name from two settings rows, read in two separate
 * queries, with a fallback for each when its row is missing or unusable.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalteTia.Domain.Enums;
using JalteTia.Domain.Entities;
using JalteTia.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Hotel.Queries
{
    public sealed class GetPropertyInfoHandler : IRequestHandler<GetPropertyInfoQuery, PropertyInfo>
    {
        private readonly IJalteTiaDbContext db;
        public GetPropertyInfoHandler(IJalteTiaDbContext db) => this.db = db;
        public async Task<PropertyInfo> Handle(GetPropertyInfoQuery q, CancellationToken ct)
        {
            var s = await db.Settings.FirstOrDefaultAsync(x => x.Key == SettingKeys.PropertyKind, ct);
            // Kind stays null when the row or its value is missing or the text doesn't parse;
            // Enum.TryParse also accepts numeric text, even numbers outside the defined members.
            var kind = s?.Value != null && Enum.TryParse<PropertyKind>(s.Value, out var k) ? (PropertyKind?)k : null;
            var s2 = await db.Settings.FirstOrDefaultAsync(x => x.Key == SettingKeys.PropertyName, ct);
            // Blank or whitespace-only names fall back to the kind's member name, and to "Hotel"
            // only when kind is also null.
            var name = !string.IsNullOrWhiteSpace(s2?.Value) ? s2.Value : kind?.ToString() ?? "Hotel";
            return new PropertyInfo(kind, name);
        }
    }
}
