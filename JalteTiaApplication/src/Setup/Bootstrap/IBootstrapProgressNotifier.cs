using System.Collections.Generic;

namespace JalteTia.Application.Setup.Bootstrap;

/// <summary>
/// One step transition: the step's name, its new status and an optional detail line.
/// </summary>
public record BootstrapStepEvent(string StepName, BootstrapStepStatus Status, string? Detail);

/// <summary>
/// Notifications about progress of each bootstrap step.
/// </summary>
public interface IBootstrapProgressNotifier
{
    /// <summary>
    /// Starts a new run with the full list of step names, so steps are known before they begin.
    /// </summary>
    void Reset(IReadOnlyList<string> stepNames);
    void RaiseStarted(string stepName);
    void RaiseSucceeded(string stepName, string? detail = null);
    void RaiseWarned(string stepName, string detail);
    void RaiseFailed(string stepName, string detail);

    /// <summary>
    /// Raised for each step transition reported through the methods above.
    /// </summary>
    event EventHandler<BootstrapStepEvent>? StepChanged;
}
