/*
 * Checks every ProfileState value against the classification extension methods by comparing sorted
 * sets of states. Because AllStates is enumerated from the enum itself, any member missing from
 * the expected lists makes an equality fail. An undefined value must throw rather than be
 * classified.
 */
using System;
using System.Linq;
using NorveVia.Platform.NativeInterop.Enums.TaskManager;
using NorveVia.UI.Framework.Exceptions;
using Xunit;
using static NorveVia.Platform.NativeInterop.Enums.TaskManager.ProfileState;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Tests;

public class ProfileStateExtensionTests
{
    /// <summary>
    /// Takes every defined value, so the checks cover the whole enum, not a hand-picked list.
    /// </summary>
    private static readonly ProfileState[] AllStates = Enum.GetValues(typeof(ProfileState)).OfType<object>().Select(value => (ProfileState)value).ToArray();

    /// <summary>
    /// Both sides are sorted, so expected states can be listed in any order.
    /// </summary>
    private static ProfileState[] Where(Func<ProfileState, bool> predicate) => AllStates.Where(predicate).OrderBy(s => s).ToArray();

    private static ProfileState[] Sorted(params ProfileState[] states) => states.OrderBy(s => s).ToArray();

    [Fact]
    public void Every_state_is_classified()
    {
        // Seven states count as running; among them, HOLDED counts as running and STOPPING is the
        // only running state that is not active.
        var running = Sorted(DC_TM_PROFILE_STATE_PENDING, DC_TM_PROFILE_STATE_READY, DC_TM_PROFILE_STATE_SCHEDULED,
            DC_TM_PROFILE_STATE_STARTING, DC_TM_PROFILE_STATE_BREAKING, DC_TM_PROFILE_STATE_STOPPING, DC_TM_PROFILE_STATE_HOLDED);

        Assert.Equal(running, Where(s => s.IsRunning()));
        Assert.Equal(running.Where(s => s != DC_TM_PROFILE_STATE_STOPPING).ToArray(), Where(s => s.IsActive()));
        // Only FINISHED, STOPPED and FAILED count as finished, and FAILED is also the only state
        // that counts as failed.
        Assert.Equal(Sorted(DC_TM_PROFILE_STATE_FINISHED, DC_TM_PROFILE_STATE_STOPPED, DC_TM_PROFILE_STATE_FAILED), Where(s => s.IsFinished()));
        Assert.Equal(new[] { DC_TM_PROFILE_STATE_STOPPING }, Where(s => s.IsStopping()));
        Assert.Equal(new[] { DC_TM_PROFILE_STATE_FAILED }, Where(s => s.IsFailed()));
    }

    [Fact]
    public void An_unknown_state_throws_instead_of_counting_as_not_running()
    {
        // Value 99 is not a member of the enum, so both checks must throw UnexpectedValueException
        // rather than return false.
        Assert.Throws<UnexpectedValueException>(() => ((ProfileState)99).IsRunning());
        Assert.Throws<UnexpectedValueException>(() => ((ProfileState)99).IsActive());
    }
}
