/*
 * Result codes of task-manager calls and message sends; PRAGUE_OK is zero, so it is the default
 * value.
 */
namespace NorveVia.Platform.NativeInterop;

public enum PragueErrorCode
{
    PRAGUE_OK = 0,
    PRAGUE_PENDING,
    PRAGUE_NOT_FOUND,
    EVS_S_OK,
    EVS_S_SKIP_MESSAGE,
    EVS_S_MESSAGE_TIMEOUT,
    EVS_E_DECIDING_CANCELLED,
    EVS_E_DISPATCHER_NO_DECIDING_LISTENERS,
    ErrorHasBeenDecided,
}
