/*
 * Wraps one task-manager profile, identified by its native name, for UI code. It keeps the
 * profile's state, lazily caches its statistics and settings, and forwards start, stop, pause and
 * resume requests to ITaskManager. Product events arrive through a ProfileProductEventsFilter
 * bound to that name: state changes update State and the statistics timer, settings changes clear
 * the settings cache, and deletion sets the _deleting flag, which turns later operations and
 * events into no-ops. While the profile is running and the idle provider does not report idle, a
 * one-second UI timer clears the statistics cache and raises StatisticsChanged so listeners
 * re-read Statistics.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Threading;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Enums.TaskManager;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.Pure.RestoreTool.InteropLayer.Settings;
using NorveVia.UI.Core.Navigation;
using NorveVia.UI.Framework.Extensions.DateTimes;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Threading.Dispatchers;
using NorveVia.UI.Framework.Threading.Executing;
using NorveVia.UI.Framework.Threading.Timers;
using NorveVia.UI.Framework.Events;
using NorveVia.UI.Framework.Log;

namespace NorveVia.Pure.RestoreTool.InteropLayer;

public sealed class ProfileHelper
{
    /// <summary>
    /// Guards _statisticsCache and _settingsCache, which property getters read and which event
    /// handlers and the timer clear.
    /// </summary>
    private readonly object _locker = new object();

    public ProfileHelper(
        ITaskManager taskManager,
        IProfileProductEvents productEvents,
        string profileNativeName,
        ComponentTracer tracer,
        IdleStateProvider idleStateProvider)
    {
        Guard.ArgumentIsNotNull(taskManager);
        Guard.ArgumentIsNotNull(productEvents);
        Guard.ArgumentIsNotNull(profileNativeName);
        Guard.ArgumentIsNotNull(tracer);
        Guard.ArgumentIsNotNull(idleStateProvider);

        _taskManager = taskManager;
        _profileNativeName = profileNativeName;
        _profileName = ProfileNameConverter.ParseNativeName(profileNativeName);
        _tracer = tracer;
        _idleStateProvider = idleStateProvider;
        _eventsFilter = new ProfileProductEventsFilter(productEvents, profileNativeName);
        // The timer is created here but started only by UpdateStatisticsTimerState; each
        // one-second tick goes through OnStatisticsChanged.
        _statisticsTimer = TimerFactory.CreateOnUi(OnStatisticsTimerTick, TimeSpan.FromSeconds(1));
        // Handlers are attached before the initial state is read below, so a change reported after
        // that read still reaches OnProfileStateChanged.
        _eventsFilter.ProfileStateChanged += OnProfileStateChanged;
        _eventsFilter.ProfileSettingsModified += OnProfileSettingsModified;
        _eventsFilter.ProfileDeleted += OnProfileDeleted;
        SubscribeOnIdleStateProviderEvents(idleStateProvider);

        var profileBase = _taskManager.GetProfileInfo<ProfileBase>(_profileName, profileNativeName);
        State = (ProfileState)profileBase.state;
        TraceInfo("State={0}", "ctor", State);
        // Starts the timer at once when the profile is already in a running state and the system
        // is not idle.
        UpdateStatisticsTimerState();
    }

    /// <summary>
    /// The changing event handler will be called inside this class method Dispatcher
    /// </summary>
    public event Action<string, ProfileState, ProfileState> ProfileStateChanged = (e, h, m) => { };

    public event EventHandler SettingsModified = (e, h) => { };

    public event EventHandler StatisticsChanged = (e, h) => { };

    #region Properties

    /// <summary>
    /// Set in the constructor and on every state-change message, including messages that arrive
    /// while the profile is being deleted.
    /// </summary>
    public ProfileState State { get; private set; }

    /// <summary>
    /// Reads through Statistics, so it returns the cached snapshot's error until the next tick or
    /// state change clears the cache.
    /// </summary>
    public uint LastError => (uint)Statistics.LastError;

    public BackupStatistics Statistics
    {
        get
        {
            lock (_locker)
            {
                // Queries the task manager only when the cache is empty; OnStatisticsChanged sets
                // it back to null, so reads between two clears return the same snapshot.
                return _statisticsCache ?? (_statisticsCache = GetStatistics());
            }
        }
    }


    #endregion

    #region Operations

    /// <summary>
    /// Always queries the task manager and bypasses the cache; the Statistics getter calls this to
    /// refill it.
    /// </summary>
    public BackupStatistics GetStatistics()
    {
        var statistics = _taskManager.GetProfileInfo<BackupStatistics>(_profileName, _profileNativeName);
        TraceInfo("statistics updated Stage={0} " +
                  "Completion={1}% " +
                  "Errors={2} " +
                  "TotalFiles={3} " +
                  "TotalSize={4} " +
                  "FilesProcessed={5} " +
                  "SkippedFiles={6} " +
                  "CurObjectProgress={7}",
            nameof(Statistics),
            (BackupTaskStage)statistics.Stage,
            statistics.Completion,
            statistics.Errors,
            statistics.TotalFiles,
            statistics.TotalSize,
            statistics.FilesProcessed,
            statistics.SkippedFiles,
            statistics.CurObjectProgress);
        return statistics;
    }

    public void Start()
    {
        RequestStateChange(TaskRequestState.Run, DelayFlags.None);
    }

    public void Stop()
    {
        RequestStateChange(TaskRequestState.Break, DelayFlags.None);
    }

    public void Pause()
    {
        RequestStateChange(TaskRequestState.Holded, DelayFlags.None);
    }

    /// <summary>
    /// Asks for Run like Start does, but passes the delayed-wake-up flag instead of None.
    /// </summary>
    public void Resume()
    {
        RequestStateChange(TaskRequestState.Run, DelayFlags.DC_TM_DELAYED_WAKE_UP);
    }

    public void DeleteProfile()
    {
        // _deleting is set by OnProfileDeleted, so this only blocks calls made after the deletion
        // event has been handled.
        if (_deleting)
        {
            TraceError("profile already deleted", nameof(DeleteProfile));
            return;
        }

        _taskManager.DeleteProfile(_profileNativeName);
    }

    /// <summary>
    /// Set on the UI thread by OnProfileDeleted after _deleting is set, so for a while _deleting
    /// can be true while this is still false.
    /// </summary>
    public bool IsProfileDeleted { get; private set; }

    public Cfg GetSettings()
    {
        // The assertion checks IsProfileDeleted rather than _deleting, so calls made between the
        // deletion event and the UI update still pass it.
        Guard.Assert(!IsProfileDeleted, $"!IsProfileDeleted ProfileName={_profileNativeName} (profile is deleted)");
        lock (_locker)
        {
            // The cached Cfg is returned to every caller until OnProfileSettingsModified sets it
            // to null.
            if (_settingsCache is not null)
            {
                return _settingsCache;
            }

            var profile = _taskManager.GetProfileInfo<NorveVia.Platform.NativeInterop.Structs.Profile>(_profileName, _profileNativeName);
            var settingsCache = (Cfg)profile.Profile1.DeepCopyStruct();
            var settings = (FileSyncProfile)settingsCache.settings;
            // Start and finish times that are not valid are logged as default(DateTime) rather
            // than converted to local time.
            TraceInfo("Get profile info for {0}, State={1}, " +
                      " StorageGUID={2} Backup.ID={3} Backup.Name='{4}' " +
                      "completion: {5}%, " +
                      "start time {6}, " +
                      "finish time {7}",
                nameof(GetSettings),
                _profileNativeName,
                (ProfileState)profile.state,
                settings?.StorageGUID,
                settings?.Backup?.ID,
                settings?.Backup?.Name,
                profile.statistics.Completion,
                profile.statistics.StartTime.IsValidTime() ? profile.statistics.StartTime.DateTimeFrom().ToLocalTimeSafe(true) : default(DateTime),
                profile.statistics.FinishTime.IsValidTime() ? profile.statistics.FinishTime.DateTimeFrom().ToLocalTimeSafe(true) : default(DateTime));
            return _settingsCache = settingsCache;
        }
    }

    public PragueErrorCode ApplySettings(Cfg cfg)
    {
        if (_deleting)
        {
            TraceError("task has been deleted", nameof(ApplySettings));
            // While deleting, the task manager is not called and PRAGUE_PENDING is returned.
            return PragueErrorCode.PRAGUE_PENDING;
        }

        var res = _taskManager.SetProfileInfo(_profileName, _profileNativeName, cfg);
        if (res != PragueErrorCode.PRAGUE_OK)
        {
            // A failing code is traced and still returned to the caller unchanged.
            TraceError("SetProfileInfo returns error: {0}", nameof(ApplySettings), res);
        }

        return res;
    }

    #endregion

    #region RequestStateChange

    /// <summary>
    /// Shared path for Start, Stop, Pause and Resume; the result code is only traced, so callers
    /// get no feedback on whether the request was accepted.
    /// </summary>
    private void RequestStateChange(TaskRequestState state, DelayFlags flags)
    {
        if (_deleting)
        {
            TraceError("task has been deleted", nameof(RequestStateChange));
            return;
        }

        PragueErrorCode res = default;
        _taskManager.TrySetProfileState(_profileNativeName, state, flags, ref res);
        TraceInfo("set profile state to {0} state result {1}", nameof(RequestStateChange), state, res);
    }

    #endregion

    #region Subscribe on task manager events

    /// <summary>
    /// State is updated before the _deleting check, so it keeps following the task manager even
    /// when no event is raised.
    /// </summary>
    private void OnProfileStateChanged(object sender, PragueMessageArgs<ProfileBase> args)
    {
        var oldState = State;
        var newState = State = (ProfileState)args.Message.state;
        if (_deleting)
        {
            TraceInfo(
                "state changing ignored while profile deleting (oldState={0}, newState={1})",
                nameof(OnProfileStateChanged), oldState, newState);
            return;
        }

        TraceInfo("state changed from {0} to {1}", nameof(OnProfileStateChanged), oldState, newState);
        UpdateStatisticsTimerState();
        // When the profile leaves a running state, statistics are refreshed before subscribers
        // hear of the change; when it enters one, they are refreshed after. For example, STARTING
        // to FINISHED clears the cache and raises StatisticsChanged, then raises
        // ProfileStateChanged, while IDLE to STARTING raises ProfileStateChanged first. A change
        // between two running states, such as STARTING to HOLDED, makes neither call here.
        if (oldState.IsRunning() && !newState.IsRunning())
        {
            OnStatisticsChanged();
        }

        ProfileStateChanged(_profileNativeName, oldState, newState);
        if (!oldState.IsRunning() && newState.IsRunning())
        {
            OnStatisticsChanged();
        }
    }

    private void OnProfileSettingsModified(object sender, PragueMessageArgs<ProfileBase> pragueMessageArgs)
    {
        if (_deleting)
        {
            TraceInfo("settings changing ignored while profile deleting", nameof(OnProfileSettingsModified));
            return;
        }

        lock (_locker)
        {
            TraceInfo(nameof(OnProfileSettingsModified));
            // Only the cache is cleared; the new settings are read from the task manager on the
            // next GetSettings call.
            _settingsCache = null;
        }

        SettingsModified(this, EventArgs.Empty);
    }

    private void OnProfileDeleted(object sender, EventArgs args)
    {
        TraceInfo(nameof(OnProfileDeleted));
        // Set synchronously, before the UI-thread update of IsProfileDeleted, so the handlers and
        // the public operations see the deletion at once.
        _deleting = true;
        // With _deleting now true, this always stops the timer.
        UpdateStatisticsTimerState();
        Executers.InUiAsync(() => IsProfileDeleted = true);
    }

    #endregion

    #region Idle state provider events

    /// <summary>
    /// Both idle events run the same check, so idle start stops the timer and idle stop restarts it
    /// only if the profile is still running.
    /// </summary>
    private void OnIdleStarted(object sender, EventArgs args) => UpdateStatisticsTimerState();

    private void OnIdleStopped(object sender, EventArgs args) => UpdateStatisticsTimerState();

    #endregion

    #region Statistics changing

    private void OnStatisticsTimerTick() => OnStatisticsChanged();

    /// <summary>
    /// After deletion, the cache is not cleared and no event is raised.
    /// </summary>
    private void OnStatisticsChanged()
    {
        if (_deleting)
        {
            return;
        }

        // The lock covers only the clear; StatisticsChanged is raised after it is released.
        lock (_locker)
        {
            _statisticsCache = null;
        }

        StatisticsChanged(this, EventArgs.Empty);
    }

    private void UpdateStatisticsTimerState()
    {
        // All four conditions must hold. For example, HOLDED counts as running, so the timer keeps
        // ticking while paused unless the system is idle.
        var canStartTimer = !_deleting && !IsProfileDeleted && State.IsRunning() && !_idleStateProvider.IsIdle;
        if (canStartTimer)
        {
            _statisticsTimer.Start();
            return;
        }

        _statisticsTimer.Stop();
    }

    #endregion

    #region IdleStateProvider Events

    private void SubscribeOnIdleStateProviderEvents(IdleStateProvider idleStateProvider)
    {
        // Each handler is wrapped together with a callback that removes the wrapper from the same
        // event.
        idleStateProvider.IdleStarted += WeakEventHandlerFactory.Wrap<EventHandler>(OnIdleStarted, h => idleStateProvider.IdleStarted -= h);
        idleStateProvider.IdleStopped += WeakEventHandlerFactory.Wrap<EventHandler>(OnIdleStopped, h => idleStateProvider.IdleStopped -= h);
    }

    #endregion

    #region Trace

    /// <summary>
    /// Conditional("TRACE") drops calls to these methods, including evaluation of their arguments,
    /// in builds where the TRACE symbol is not defined.
    /// </summary>
    [System.Diagnostics.Conditional("TRACE")]
    private void TraceInfo(string format, string method, params object[] args)
    {
        if (ComponentTracer.CanTraceInfo)
        {
            // The message is formatted with the invariant culture and prefixed with the method
            // name, the instance hash code and the profile name, which tells lines from different
            // instances apart.
            _tracer.TraceInformation($"{nameof(ProfileHelper)}.{method} " +
                                     $"hc={GetHashCode()} " +
                                     $"Task {_profileNativeName} " +
                                     $"{string.Format(CultureInfo.InvariantCulture, format, args)}");
        }
    }

    [System.Diagnostics.Conditional("TRACE")]
    private void TraceInfo(string method)
    {
        if (ComponentTracer.CanTraceInfo)
        {
            _tracer.TraceInformation($"{nameof(ProfileHelper)}.{method} " +
                                     $"hc={GetHashCode()} Task {_profileNativeName}");
        }
    }

    [System.Diagnostics.Conditional("TRACE")]
    private void TraceError(string format, string method, params object[] args)
    {
        if (ComponentTracer.CanTraceError)
        {
            // Error lines also include the current State, unlike the info lines.
            _tracer.TraceError($"{nameof(ProfileHelper)}.{method}" +
                               $"({_profileNativeName}, {State}) " +
                               $"hc={GetHashCode()}: " +
                               $"{string.Format(CultureInfo.InvariantCulture, format, args)}");
        }
    }

    #endregion

    /// <summary>
    /// Volatile because the deletion handler writes it and most operations, handlers and the timer
    /// check read it.
    /// </summary>
    private volatile bool _deleting;
    private BackupStatistics? _statisticsCache;
    private Cfg? _settingsCache;
    private readonly ProfileProductEventsFilter _eventsFilter;
    private readonly ITimer _statisticsTimer;
    private readonly ITaskManager _taskManager;
    private readonly string _profileNativeName;
    private readonly ProfileName _profileName;
    private readonly ComponentTracer _tracer;
    private readonly IdleStateProvider _idleStateProvider;

    /// <summary>
    /// Used only to cast statistics.Stage for the trace in GetStatistics; its values run from 0 for
    /// Undefined to 5 for Paused, in declaration order.
    /// </summary>
    private enum BackupTaskStage
    {
        Undefined,
        Starting,
        CalculatingSize,
        ProcessingFiles,
        Cleanup,
        Paused,
    }
}
