/*
 * Broadcasts bootstrap step status changes through the StepChanged event. Each Raise method emits
 * one status for a named step, and Reset announces every step as Pending so subscribers can build
 * the list before the runner starts. Handlers run synchronously on the raising thread, and with no
 * subscribers nothing happens.
 */
using JalteTia.Application.Setup.Bootstrap;

namespace JalteTia.Infrastructure.Setup;

/// <summary>
/// Singleton event source. The bootstrap runner raises events here; any
/// number of SignalR clients can subscribe. Pure pub/sub, no buffering.
/// </summary>
public sealed class BootstrapProgressNotifier : IBootstrapProgressNotifier
{
    public event EventHandler<BootstrapStepEvent>? StepChanged;

    /// <summary>
    /// Reset clears nothing. It only raises Pending events in the given order, and an empty list
    /// raises none.
    /// </summary>
    public void Reset(IReadOnlyList<string> stepNames)
    {
        foreach (var name in stepNames)
        {
            StepChanged?.Invoke(this, new BootstrapStepEvent(name, BootstrapStepStatus.Pending, null));
        }
    }

    public void RaiseStarted(string stepName) =>
        StepChanged?.Invoke(this, new BootstrapStepEvent(stepName, BootstrapStepStatus.Running, null));

    public void RaiseSucceeded(string stepName, string? detail = null) =>
        StepChanged?.Invoke(this, new BootstrapStepEvent(stepName, BootstrapStepStatus.Succeeded, detail));

    public void RaiseWarned(string stepName, string detail) =>
        StepChanged?.Invoke(this, new BootstrapStepEvent(stepName, BootstrapStepStatus.Warned, detail));

    public void RaiseFailed(string stepName, string detail) =>
        StepChanged?.Invoke(this, new BootstrapStepEvent(stepName, BootstrapStepStatus.Failed, detail));
}
