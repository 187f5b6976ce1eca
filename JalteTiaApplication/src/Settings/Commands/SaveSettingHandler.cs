/*
 * Inserts or updates a setting by key and then writes an audit entry that records the old and new
 * values.
 */
using JalteTia.Application.Common.Interfaces;
using JalteTia.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalteTia.Application.Settings.Commands;

public record SaveSettingCommand(string Key, string Value) : IRequest;

public class SaveSettingHandler(IJalteTiaDbContext dbContext, IAuditLogger auditLogger) : IRequestHandler<SaveSettingCommand>
{
    public async Task Handle(SaveSettingCommand command, CancellationToken cancellationToken)
    {
        var setting = await dbContext.Settings.FirstOrDefaultAsync(x => x.Key == command.Key, cancellationToken);
        // oldValue is null when the key is new, so the audit gets no old-state object and its
        // message shows "null".
        var oldValue = setting?.Value;
        
        if (setting != null)
        {
            setting.Value = command.Value;
        }
        else
        {
            dbContext.Settings.Add(new Setting { Key = command.Key, Value = command.Value });
        }

        await dbContext.SaveChangesAsync(cancellationToken);
        
        // The audit is written only after a successful save, so a failed save leaves no entry.
        await auditLogger.LogAsync(0, "UPDATE", "Setting", command.Key, oldValue != null ? new { Value = oldValue } : null, new { Value = command.Value }, $"{command.Key}: {oldValue ?? "null"} → {command.Value}");
    }
}
