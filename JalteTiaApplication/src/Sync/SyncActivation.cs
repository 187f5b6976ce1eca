namespace JalteTia.Application.Sync;

/// <summary>
/// Sent once to register this device: the registration code and the device certificate's public PEM.
/// </summary>
public record SyncActivateRequest(
    string RegistrationCode,
    string CertificatePem);

public record SyncActivateResult(
    bool Success,
    string? Error,
    SyncDeviceProfile? Profile);
