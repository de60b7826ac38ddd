/*
 * Operations on task-manager profiles, each addressed by native name. A caller reads profile data
 * as a requested structure type, replaces its Cfg settings, or deletes it. A requested state
 * change reports success as its bool and the error code through result.
 */
using NorveVia.Platform.NativeInterop.Enums.TaskManager;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Platform.NativeInterop;

public interface ITaskManager
{
    T GetProfileInfo<T>(ProfileName profileName, string profileNativeName) where T : class, IUnknownStruct;

    PragueErrorCode SetProfileInfo(ProfileName profileName, string profileNativeName, Cfg cfg);

    bool TrySetProfileState(string profileNativeName, TaskRequestState state, DelayFlags flags, ref PragueErrorCode result);

    void DeleteProfile(string profileNativeName);
}
