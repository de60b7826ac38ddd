/*
 * Drives ProfileHelper against an in-process TaskManager on the test thread, pumping that thread's
 * dispatcher so engine notifications arrive as helper events. Each test gets a fresh engine
 * holding one profile and a registered client. The helper's state and statistics events are
 * recorded in fields that the assertions read afterwards. The tests cover statistics and settings
 * caching, control requests turning into state transitions, statistics polling that pauses while
 * the user is idle, and how a helper acts once its profile is deleted.
 */
using System;
using System.Collections.Generic;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Enums.TaskManager;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.Pure.RestoreTool.InteropLayer.Settings;
using NorveVia.UI.Core.Navigation;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.NativeMethods.Api.User32;
using Xunit;
using static NorveVia.Platform.NativeInterop.Enums.TaskManager.ProfileState;
using static NorveVia.Pure.RestoreTool.InteropLayer.Tests.UiThread;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Tests;

/// <summary>
/// Joins ProfileHelper to the task-manager stand-in as the example does.
/// </summary>
public class ProfileHelperTests
{
    private const string Name = "Backup$1";

    private readonly TaskManager _engine;
    /// <summary>
    /// Every ProfileStateChanged the helper raises is kept here as an (old, new) pair, in arrival
    /// order.
    /// </summary>
    private readonly List<(ProfileState Old, ProfileState New)> _stateChanges = new();
    /// <summary>
    /// Counts StatisticsChanged from every helper made by CreateHelper, including a second helper
    /// in the same test.
    /// </summary>
    private int _statisticsChanges;

    public ProfileHelperTests()
    {
        // Runs first so the UI dispatcher is this thread's dispatcher, which is the one that
        // PumpUntil and Pump push frames on.
        Use();
        _engine = new TaskManager(TimeSpan.FromMilliseconds(50));
        _engine.AddProfile(Name, NewSettings("Documents"), 100000);
        _engine.RegisterClient();
    }

    /// <summary>
    /// Each call gives a new storage GUID and backup ID 7; only the backup name varies, and
    /// BackupName reads it back through the same FileSyncProfile cast.
    /// </summary>
    private static Cfg NewSettings(string backupName) =>
        new Cfg { settings = new FileSyncProfile { StorageGUID = Guid.NewGuid(), Backup = new BackupInfo { ID = 7, Name = backupName } } };

    private static string BackupName(Cfg cfg) => ((FileSyncProfile)cfg.settings).Backup.Name;

    /// <summary>
    /// By default the idle threshold is one hour, so idleness never pauses polling within a test
    /// unless a shorter provider is passed in.
    /// </summary>
    private ProfileHelper CreateHelper(IdleStateProvider idleStateProvider = null)
    {
        var helper = new ProfileHelper(_engine, new ProfileProductEvents(_engine), Name,
            ComponentTracer.Get("Tests", this, true), idleStateProvider ?? new IdleStateProvider(TimeSpan.FromHours(1)));
        helper.ProfileStateChanged += (name, oldState, newState) => _stateChanges.Add((oldState, newState));
        helper.StatisticsChanged += (sender, args) => _statisticsChanges++;
        return helper;
    }

    /// <summary>
    /// Reads the state straight from the engine, bypassing the helper, so it still works after the
    /// helper has stopped tracking the profile.
    /// </summary>
    private ProfileState EngineState() => (ProfileState)_engine.GetProfileInfo<ProfileBase>(ProfileName.Backup, Name).state;

    [Fact]
    public void Reading_a_profile_caches_statistics_until_a_state_change_or_a_tick()
    {
        var helper = CreateHelper();
        Assert.Equal(DC_TM_PROFILE_STATE_IDLE, helper.State);
        // While idle, repeated reads return the same Statistics object, so nothing is refetched.
        var idle = helper.Statistics;
        Assert.Same(idle, helper.Statistics);
        Assert.Equal(0u, helper.LastError);

        helper.Start();
        Assert.True(PumpUntil(() => helper.State == DC_TM_PROFILE_STATE_STARTING));
        var running = helper.Statistics;
        // Entering STARTING replaces the cached statistics with a new object.
        Assert.NotSame(idle, running);
        // Later, a periodic refresh replaces the object again without a state change, and the new
        // object shows more files processed.
        Assert.True(PumpUntil(() => !ReferenceEquals(running, helper.Statistics)));
        Assert.True(helper.Statistics.FilesProcessed > running.FilesProcessed);
    }

    [Fact]
    public void Control_requests_reach_the_engine_and_come_back_as_state_changes()
    {
        var helper = CreateHelper();

        helper.Start();
        Assert.True(PumpUntil(() => helper.State == DC_TM_PROFILE_STATE_STARTING));
        helper.Pause();
        Assert.True(PumpUntil(() => helper.State == DC_TM_PROFILE_STATE_HOLDED));
        helper.Resume();
        Assert.True(PumpUntil(() => helper.State == DC_TM_PROFILE_STATE_STARTING));
        helper.Stop();
        Assert.True(PumpUntil(() => helper.State == DC_TM_PROFILE_STATE_STOPPED));

        // Stop passes through STOPPING before STOPPED, so the helper reports five transitions, in
        // this exact order.
        Assert.Equal(new[]
        {
            (DC_TM_PROFILE_STATE_IDLE, DC_TM_PROFILE_STATE_STARTING),
            (DC_TM_PROFILE_STATE_STARTING, DC_TM_PROFILE_STATE_HOLDED),
            (DC_TM_PROFILE_STATE_HOLDED, DC_TM_PROFILE_STATE_STARTING),
            (DC_TM_PROFILE_STATE_STARTING, DC_TM_PROFILE_STATE_STOPPING),
            (DC_TM_PROFILE_STATE_STOPPING, DC_TM_PROFILE_STATE_STOPPED),
        }, _stateChanges);
    }

    [Fact]
    public void Statistics_are_polled_only_while_running_and_not_idle()
    {
        // Marks fresh user input so the 2.5-second idle clock starts from now.
        User32Dll.SimulateInput();
        var idleStateProvider = new IdleStateProvider(TimeSpan.FromSeconds(2.5));
        var helper = CreateHelper(idleStateProvider);

        helper.Start();
        // One change when the run starts, then one a second.
        Assert.True(PumpUntil(() => _statisticsChanges >= 2));

        // Once the provider reports idle, pumping for the whole threshold again must add no
        // statistics changes.
        Assert.True(PumpUntil(() => idleStateProvider.IsIdle));
        var whileIdle = _statisticsChanges;
        Pump(2.5);
        Assert.Equal(whileIdle, _statisticsChanges);

        // New input ends idleness, and polling resumes without any state change.
        User32Dll.SimulateInput();
        Assert.True(PumpUntil(() => _statisticsChanges > whileIdle));

        helper.Stop();
        Assert.True(PumpUntil(() => helper.State == DC_TM_PROFILE_STATE_STOPPED));
        // After STOPPED the profile is no longer running, so the count stays fixed.
        var afterRun = _statisticsChanges;
        Pump(2.5);
        Assert.Equal(afterRun, _statisticsChanges);

        // A helper made for a profile that already runs polls without waiting for a state change.
        helper.Start();
        Assert.True(PumpUntil(() => helper.State == DC_TM_PROFILE_STATE_STARTING));
        var polls = 0;
        var late = CreateHelper();
        late.StatisticsChanged += (sender, args) => polls++;
        // The late helper has three seconds to raise its first StatisticsChanged.
        Assert.True(PumpUntil(() => polls > 0, 3));
    }

    [Fact]
    public void Settings_are_cached_until_modified_and_applied_through_the_engine()
    {
        var helper = CreateHelper();
        var modified = 0;
        helper.SettingsModified += (sender, args) => modified++;

        var settings = helper.GetSettings();
        Assert.Same(settings, helper.GetSettings());
        ((FileSyncProfile)settings.settings).Backup.Name = "Renamed";

        // A successful apply returns PRAGUE_OK, and the engine then raises one modification, which
        // drops the cached settings.
        Assert.Equal(PragueErrorCode.PRAGUE_OK, helper.ApplySettings(settings));
        Assert.True(PumpUntil(() => modified == 1));
        // After the modification, GetSettings returns a new object that carries the renamed
        // backup.
        Assert.NotSame(settings, helper.GetSettings());
        Assert.Equal("Renamed", BackupName(helper.GetSettings()));

        _engine.DeleteProfile(Name);
        // Until the helper learns of the deletion, the engine answers with PRAGUE_NOT_FOUND; once
        // IsProfileDeleted is true, the test expects PRAGUE_PENDING.
        Assert.Equal(PragueErrorCode.PRAGUE_NOT_FOUND, helper.ApplySettings(settings));
        Assert.True(PumpUntil(() => helper.IsProfileDeleted));
        Assert.Equal(PragueErrorCode.PRAGUE_PENDING, helper.ApplySettings(settings));
    }

    [Fact]
    public void A_deleted_profile_ignores_requests_and_refuses_settings()
    {
        var helper = CreateHelper();

        helper.DeleteProfile();
        // Deletion takes effect only when the engine's notification is pumped, so IsProfileDeleted
        // is still false right after the call.
        Assert.False(helper.IsProfileDeleted);
        Assert.True(PumpUntil(() => helper.IsProfileDeleted));
        // After deletion, GetSettings throws instead of returning settings.
        Assert.Throws<InvalidOperationException>(() => helper.GetSettings());

        // The engine has a profile of that name again, but the deleted helper sends it nothing.
        _engine.AddProfile(Name, NewSettings("Documents"), 10);
        helper.Start();
        Pump(0.3);
        // The engine state stays IDLE, which shows that the Start request never reached the
        // engine.
        Assert.Equal(DC_TM_PROFILE_STATE_IDLE, EngineState());
    }
}
