using MediatR;

namespace JalteTia.Application.License.Commands;

/// <summary>
/// Command to mark the current license as activated.
/// </summary>
public class MarkLicenceAsActivatedCommand : IRequest<bool>
{
    /// <summary>
    /// Carries the activation state together with the identifiers of the key and machine it applies
    /// to.
    /// </summary>
    public bool IsActive { get; set; }
    public required string HardwareId { get; set; }
    public int ActivationKeyId { get; set; }
    public required string ActivationKey { get; set; }
}
