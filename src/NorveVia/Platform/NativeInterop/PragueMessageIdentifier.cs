/*
 * Kinds of profile message: state change, creation, deletion, modification and settings change.
 */
namespace NorveVia.Platform.NativeInterop;

public enum PragueMessageIdentifier
{
    PM_MT_PROFILE_STATE_CHANGED,
    PM_MT_PROFILE_CREATED,
    PM_MT_PROFILE_DELETED,
    PM_MT_PROFILE_MODIFIED,
    PM_MT_PROFILE_SETTINGS_MODIFIED,
}
