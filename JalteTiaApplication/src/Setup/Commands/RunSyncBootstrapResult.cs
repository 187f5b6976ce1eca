using JalteTia.Application.Setup.Bootstrap;
using MediatR;

namespace JalteTia.Application.Setup.Commands;

/// <summary>
/// The outcome of one bootstrap step, with the detail line shown for it.
/// </summary>
public record BootstrapStepResult(string Name, BootstrapStepStatus Status, string Detail);

/// <summary>
/// Outcome of the sync-bootstrap flow: whether the terminal was activated,
/// whether any step reported warnings, and the result of each step.
/// </summary>
public record RunSyncBootstrapResult(
    bool Activated,
    bool AnyWarnings,
    IReadOnlyList<BootstrapStepResult> Steps);
