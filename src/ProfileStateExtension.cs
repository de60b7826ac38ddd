/*
 * Extension methods that sort ProfileState values into finished, stopping, failed, running and
 * active groups; ProfileHelper uses IsRunning to drive its timer and its statistics refreshes.
 */
using NorveVia.Platform.NativeInterop.Enums.TaskManager;
using NorveVia.UI.Framework.Exceptions;

namespace NorveVia.Pure.RestoreTool.InteropLayer;

public static class ProfileStateExtension
{
    /// <summary>
    /// Any value not listed here simply returns false.
    /// </summary>
    public static bool IsFinished(this ProfileState state)
    {
        return state switch {
            ProfileState.DC_TM_PROFILE_STATE_FINISHED
            or ProfileState.DC_TM_PROFILE_STATE_STOPPED
            or ProfileState.DC_TM_PROFILE_STATE_FAILED
                => true,
            _ => false,
        };
    }

    public static bool IsStopping(this ProfileState state)
    {
        return state is ProfileState.DC_TM_PROFILE_STATE_STOPPING;
    }

    public static bool IsFailed(this ProfileState state)
    {
        return state is ProfileState.DC_TM_PROFILE_STATE_FAILED;
    }

    /// <summary>
    /// STOPPING counts as running, so this is the running set minus STOPPING; BREAKING and HOLDED
    /// still count as active.
    /// </summary>
    public static bool IsActive(this ProfileState state)
    {
        return IsRunning(state) && !IsStopping(state);
    }

    public static bool IsRunning(this ProfileState state)
    {
        return IsRunningState(state);
    }

    /// <summary>
    /// Every known state is listed explicitly, and any other value throws UnexpectedValueException
    /// rather than counting as not running.
    /// </summary>
    private static bool IsRunningState(ProfileState state)
    {
        return state switch {
            ProfileState.DC_TM_PROFILE_STATE_IDLE or
            ProfileState.DC_TM_PROFILE_STATE_NEW or
            ProfileState.DC_TM_PROFILE_STATE_FINISHED or
            ProfileState.DC_TM_PROFILE_STATE_STOPPED or
            ProfileState.DC_TM_PROFILE_STATE_DISABLED or
            ProfileState.DC_TM_PROFILE_STATE_FAILED => false,

            ProfileState.DC_TM_PROFILE_STATE_PENDING or
            ProfileState.DC_TM_PROFILE_STATE_READY or
            ProfileState.DC_TM_PROFILE_STATE_SCHEDULED or
            ProfileState.DC_TM_PROFILE_STATE_STARTING or
            ProfileState.DC_TM_PROFILE_STATE_BREAKING or
            ProfileState.DC_TM_PROFILE_STATE_STOPPING or
            ProfileState.DC_TM_PROFILE_STATE_HOLDED => true,

            _ => throw new UnexpectedValueException(state)
        };
    }
}
