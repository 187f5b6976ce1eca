/*
 * Step states; Pending is zero, so a new status defaults to it.
 */
namespace JalteTia.Application.Setup.Bootstrap;

public enum BootstrapStepStatus
{
    Pending,
    Running,
    Succeeded,
    Warned,
    Failed,
}
