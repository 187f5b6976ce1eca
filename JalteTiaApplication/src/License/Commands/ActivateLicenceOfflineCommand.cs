using MediatR;

namespace JalteTia.Application.License.Commands;

/// <summary>
/// Activates the licence from a certificate file; answers true only when it is verified and
/// installed.
/// </summary>
public record ActivateLicenceOfflineCommand(string CertificatePath) : IRequest<bool>;
