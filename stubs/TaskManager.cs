// Stand-in for the native task manager and its message dispatcher, which cannot run here: profiles
// live in memory, a running profile processes one file per step, and every change is raised as a
// task-manager message on the timer's thread, as the engine's messages arrive.
using System;
using System.Collections.Generic;
using System.Threading;
using NorveVia.Platform.NativeInterop.Enums.TaskManager;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.Pure.RestoreTool.InteropLayer.Settings;
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Platform.NativeInterop;

public sealed class TaskManager : ITaskManager, IPragueMessageDispatcher
{
    private const int StageProcessingFiles = 3;
    private const int StagePaused = 5;

    public TaskManager(TimeSpan stepInterval)
    {
        _stepTimer = new Timer(_ => Step(), null, stepInterval, stepInterval);
    }

    public event EventHandler<PragueMessageArgs> MessageReceived = (sender, args) => { };

    public void RegisterClient() => _registered = true;

    public void Unregister() => _registered = false;

    public PragueErrorCode SendMessage(PragueMessageClass messageClass, PragueMessageIdentifier messageIdentifier, IUnknownStruct message, bool shouldDecide)
    {
        var args = new PragueMessageArgs<IUnknownStruct>(messageClass, messageIdentifier, shouldDecide, message);
        if (_registered)
        {
            MessageReceived(this, args);
        }

        return args.ErrorCode;
    }

    public void AddProfile(string profileNativeName, Cfg settings, int totalFiles)
    {
        lock (_locker)
        {
            var profile = new Profile
            {
                name = profileNativeName,
                state = (int)ProfileState.DC_TM_PROFILE_STATE_IDLE,
                Profile1 = (Cfg)settings.DeepCopyStruct(),
                statistics = new BackupStatistics { TotalFiles = totalFiles },
            };
            _profiles.Add(profileNativeName, profile);
            Raise(PragueMessageIdentifier.PM_MT_PROFILE_CREATED, profile);
        }
    }

    public T GetProfileInfo<T>(ProfileName profileName, string profileNativeName) where T : class, IUnknownStruct
    {
        lock (_locker)
        {
            var profile = _profiles[profileNativeName];
            if (typeof(T) == typeof(ProfileBase))
            {
                return (T)(IUnknownStruct)new ProfileBase { name = profile.name, state = profile.state };
            }

            return (T)(typeof(T) == typeof(BackupStatistics) ? profile.statistics.DeepCopyStruct() : profile.DeepCopyStruct());
        }
    }

    public PragueErrorCode SetProfileInfo(ProfileName profileName, string profileNativeName, Cfg cfg)
    {
        lock (_locker)
        {
            if (!_profiles.TryGetValue(profileNativeName, out var profile))
            {
                return PragueErrorCode.PRAGUE_NOT_FOUND;
            }

            profile.Profile1 = (Cfg)cfg.DeepCopyStruct();
            Raise(PragueMessageIdentifier.PM_MT_PROFILE_SETTINGS_MODIFIED, profile);
            return PragueErrorCode.PRAGUE_OK;
        }
    }

    public bool TrySetProfileState(string profileNativeName, TaskRequestState state, DelayFlags flags, ref PragueErrorCode result)
    {
        lock (_locker)
        {
            if (!_profiles.TryGetValue(profileNativeName, out var profile))
            {
                result = PragueErrorCode.PRAGUE_NOT_FOUND;
                return false;
            }

            var statistics = profile.statistics;
            switch (state)
            {
                case TaskRequestState.Run:
                    if ((ProfileState)profile.state != ProfileState.DC_TM_PROFILE_STATE_HOLDED)
                    {
                        // A new run starts from the first file; a held one goes on where it paused.
                        statistics.FilesProcessed = statistics.Completion = 0;
                        statistics.StartTime = DateTime.UtcNow.ToFileTimeUtc();
                        statistics.FinishTime = 0;
                    }

                    statistics.Stage = StageProcessingFiles;
                    SetState(profile, ProfileState.DC_TM_PROFILE_STATE_STARTING);
                    break;
                case TaskRequestState.Holded:
                    statistics.Stage = StagePaused;
                    SetState(profile, ProfileState.DC_TM_PROFILE_STATE_HOLDED);
                    break;
                case TaskRequestState.Break:
                    // Stopped at the next step.
                    SetState(profile, ProfileState.DC_TM_PROFILE_STATE_STOPPING);
                    break;
            }

            result = PragueErrorCode.PRAGUE_OK;
            return true;
        }
    }

    public void DeleteProfile(string profileNativeName)
    {
        lock (_locker)
        {
            if (_profiles.TryGetValue(profileNativeName, out var profile))
            {
                _profiles.Remove(profileNativeName);
                Raise(PragueMessageIdentifier.PM_MT_PROFILE_DELETED, profile);
            }
        }
    }

    private void Step()
    {
        lock (_locker)
        {
            foreach (var profile in _profiles.Values)
            {
                var statistics = profile.statistics;
                switch ((ProfileState)profile.state)
                {
                    case ProfileState.DC_TM_PROFILE_STATE_STOPPING:
                        statistics.FinishTime = DateTime.UtcNow.ToFileTimeUtc();
                        SetState(profile, ProfileState.DC_TM_PROFILE_STATE_STOPPED);
                        break;
                    case ProfileState.DC_TM_PROFILE_STATE_STARTING:
                        if (statistics.FilesProcessed < statistics.TotalFiles)
                        {
                            statistics.FilesProcessed++;
                            statistics.Completion = (int)(statistics.FilesProcessed * 100 / statistics.TotalFiles);
                            Raise(PragueMessageIdentifier.PM_MT_PROFILE_MODIFIED, profile);
                        }

                        if (statistics.FilesProcessed >= statistics.TotalFiles)
                        {
                            statistics.Completion = 100;
                            statistics.FinishTime = DateTime.UtcNow.ToFileTimeUtc();
                            SetState(profile, ProfileState.DC_TM_PROFILE_STATE_FINISHED);
                        }

                        break;
                }
            }
        }
    }

    private void SetState(Profile profile, ProfileState state)
    {
        if (profile.state != (int)state)
        {
            profile.state = (int)state;
            Raise(PragueMessageIdentifier.PM_MT_PROFILE_STATE_CHANGED, profile);
        }
    }

    /// <summary>
    /// Raised under the lock, so messages leave in the order of the changes.
    /// </summary>
    private void Raise(PragueMessageIdentifier messageIdentifier, ProfileBase profile)
    {
        SendMessage(PragueMessageClass.PM_MC_TASK_MANAGER, messageIdentifier, new ProfileBase { name = profile.name, state = profile.state }, false);
    }

    private readonly object _locker = new object();
    private readonly Dictionary<string, Profile> _profiles = new Dictionary<string, Profile>();
    private readonly Timer _stepTimer;
    private volatile bool _registered;
}
