/*
 * Message classes a message can carry; only the task-manager class is defined.
 */
namespace NorveVia.Platform.NativeInterop;

public enum PragueMessageClass
{
    PM_MC_TASK_MANAGER,
}
