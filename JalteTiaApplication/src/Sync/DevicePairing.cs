namespace JalteTia.Application.Sync;

using JalteTia.Domain.Entities;

/// <summary>SMTP server settings and credentials for a POS device.</summary>
public record SyncSmtpDto(
    string Host,
    int? Port,
    string Username,
    string Password,
    bool UseSsl,
    string FromAddress,
    string FromName
);

/// <summary>Stay customer profile for a POS device.</summary>
public record SyncStayCustomerDto(
    int LocalId,
    string Name,
    string? Phone,
    string? Email,
    DateTime? DateOfBirth,
    string? Nationality,
    string? DocumentType,
    string? DocumentNumber
);

/// <summary>
/// Distinct values let callers tell a rejected or deactivated device apart from a check that
/// failed.
/// </summary>
public enum SyncStatusCheckOutcome
{
    Registered,
    Unauthorized,
    Revoked,
    Failed
}

/// <summary>
/// Profile and Error are both nullable, so read Outcome before using either.
/// </summary>
public record SyncStatusCheckResult(
    SyncStatusCheckOutcome Outcome,
    SyncDeviceProfile? Profile,
    string? Error);
