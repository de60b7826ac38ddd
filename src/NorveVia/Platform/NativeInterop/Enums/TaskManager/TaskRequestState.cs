/*
 * States a caller can request for a profile: run, break off or hold.
 */
namespace NorveVia.Platform.NativeInterop.Enums.TaskManager;

public enum TaskRequestState
{
    Run,
    Break,
    Holded,
}
