/*
 * Flags for a profile state request; besides None, only DC_TM_DELAYED_WAKE_UP is defined.
 */
using System;

namespace NorveVia.Platform.NativeInterop.Enums.TaskManager;

[Flags]
public enum DelayFlags
{
    None = 0,
    DC_TM_DELAYED_WAKE_UP = 1,
}
