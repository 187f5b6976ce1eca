using MediatR;

namespace JalteTia.Application.Setup.Commands;

/// <summary>
/// Outcome of the sync-bootstrap flow: whether the terminal was activated,
/// whether any step reported warnings, and the result of each step.
/// </summary>
public record RunSyncBootstrapResult(
    bool Activated,
    bool AnyWarnings,
    IReadOnlyList<BootstrapStepResult> Steps);
