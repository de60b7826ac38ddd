/*
 * Checks PragueMessageArgs in its two forms: built around a message already in hand, or around a
 * factory that makes the message on first read.
 */
using System;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.Pure.RestoreTool.InteropLayer.Settings;
using Xunit;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Tests;

public class PragueMessageArgsTests
{
    private const PragueMessageClass TaskManagerClass = PragueMessageClass.PM_MC_TASK_MANAGER;
    private const PragueMessageIdentifier Modified = PragueMessageIdentifier.PM_MT_PROFILE_MODIFIED;

    [Fact]
    public void A_given_message_is_returned_and_marks_profile_messages()
    {
        var profile = new ProfileBase { name = "Backup$1" };
        // With a given message, the test expects IsProfileMessage to follow the message's type: a
        // ProfileBase gives true, while a Cfg built the same way gives false.
        var args = new PragueMessageArgs<ProfileBase>(TaskManagerClass, Modified, true, profile);

        Assert.Same(profile, args.Message);
        Assert.True(args.IsProfileMessage);
        Assert.True(args.ShouldDecide);
        Assert.Equal(PragueErrorCode.EVS_S_OK, args.ErrorCode);
        Assert.False(new PragueMessageArgs<Cfg>(TaskManagerClass, Modified, false, new Cfg()).IsProfileMessage);
    }

    [Fact]
    public void A_factory_runs_once_on_first_read()
    {
        var calls = 0;
        // In the factory form, the test expects IsProfileMessage to be true from the fourth
        // argument, not from a message type.
        var args = new PragueMessageArgs<Cfg>(TaskManagerClass, Modified, false, true, () => { calls++; return new Cfg(); });

        Assert.Equal(0, calls);
        // Two reads return one instance and the counter stops at one, so the first result is kept
        // and the factory is not called again.
        Assert.Same(args.Message, args.Message);
        Assert.Equal(1, calls);
        Assert.True(args.IsProfileMessage);
    }

    [Fact]
    public void A_factory_returning_null_makes_message_throw()
    {
        var args = new PragueMessageArgs<Cfg>(TaskManagerClass, Modified, false, false, () => null);

        // A null from the factory shows up only when Message is read, as ArgumentNullException,
        // not when the args are built.
        Assert.Throws<ArgumentNullException>(() => args.Message);
    }
}
