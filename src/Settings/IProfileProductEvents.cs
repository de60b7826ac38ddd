/*
 * Exposes five events for profile notifications, each carrying arguments typed to the profile base
 * message.
 */
using System;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Settings
{
  public interface IProfileProductEvents
  {
    /// <summary>
    /// Handlers read the profile through the typed arguments' Message property.
    /// </summary>
    event EventHandler<PragueMessageArgs<ProfileBase>> ProfileStateChanged;
    event EventHandler<PragueMessageArgs<ProfileBase>> ProfileCreated;
    event EventHandler<PragueMessageArgs<ProfileBase>> ProfileDeleted;
    event EventHandler<PragueMessageArgs<ProfileBase>> ProfileModified;
    event EventHandler<PragueMessageArgs<ProfileBase>> ProfileSettingsModified;
  }
}
