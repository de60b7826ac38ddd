/*
 * Turns dispatcher messages into profile events and narrows those events to chosen profile names.
 * ProfileProductEvents hands each subscription to its base class, with a filter on a single
 * message identifier. ProfileProductEventsFilter subscribes to three of those events when it is
 * constructed. It re-raises a message only when the message's profile name is in its set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.UI.Framework;
using NorveVia.UI.Framework.Extensions.Collections;
using NorveVia.UI.Framework.Extensions.Enumerables;
using NorveVia.UI.Framework.Guards;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Settings
{
  public class ProfileProductEvents : BasePragueMessagesHandler, IProfileProductEvents
  {
    public ProfileProductEvents(IMessageDispatcher dispatcher) : base(dispatcher)
    {
    }

    public event EventHandler<PragueMessageArgs<ProfileBase>> ProfileStateChanged
    {
      // The filter sets only the message identifier and leaves its other two arguments null.
      add => AddTypedMessageHandler(new MessageFilter(null, PragueMessageIdentifier.PM_MT_PROFILE_STATE_CHANGED, null), value);
      // Handlers cannot be detached: using -= on any of these events throws
      // InvalidOperationException.
      remove => throw new InvalidOperationException();
    }

    public event EventHandler<PragueMessageArgs<ProfileBase>> ProfileCreated
    {
      add => AddTypedMessageHandler(new MessageFilter(null, PragueMessageIdentifier.PM_MT_PROFILE_CREATED, null), value);
      remove => throw new InvalidOperationException();
    }

    public event EventHandler<PragueMessageArgs<ProfileBase>> ProfileDeleted
    {
      add => AddTypedMessageHandler(new MessageFilter(null, PragueMessageIdentifier.PM_MT_PROFILE_DELETED, null), value);
      remove => throw new InvalidOperationException();
    }

    public event EventHandler<PragueMessageArgs<ProfileBase>> ProfileModified
    {
      add => AddTypedMessageHandler(new MessageFilter(null, PragueMessageIdentifier.PM_MT_PROFILE_MODIFIED, null), value);
      remove => throw new InvalidOperationException();
    }

    public event EventHandler<PragueMessageArgs<ProfileBase>> ProfileSettingsModified
    {
      add => AddTypedMessageHandler(new MessageFilter(null, PragueMessageIdentifier.PM_MT_PROFILE_SETTINGS_MODIFIED, null), value);
      remove => throw new InvalidOperationException();
    }
  }


  public class ProfileProductEventsFilter
  {
    /// <summary>
    /// A single name is wrapped in a one-element array and goes through the same checks.
    /// </summary>
    public ProfileProductEventsFilter(IProfileProductEvents profileProduct, string profileName) : this(profileProduct, new string[] { profileName })
    {
    }

    public ProfileProductEventsFilter(IProfileProductEvents profileProduct, IEnumerable<string> profileNames)
    {
      Guard.ArgumentIsNotNull(profileProduct);
      Guard.ArgumentIsNotNull(profileNames);
      // Requires at least one name and rejects any name that is null, empty or whitespace, so an
      // empty list fails here.
      Guard.Argument(profileNames.Any() && profileNames.None(string.IsNullOrWhiteSpace));

      // The set drops duplicates and compares names case-sensitively, so "Work" and "work" are two
      // entries.
      _profileNames.AddRange(profileNames);

      // Only state-changed, settings-modified and deleted events are forwarded; the created and
      // modified events are never subscribed.
      profileProduct.ProfileStateChanged += OnProfileStateChanged;
      profileProduct.ProfileSettingsModified += OnProfileSettingsModified;
      profileProduct.ProfileDeleted += OnProfileDeleted;
    }

    /// <summary>
    /// Starting with an empty delegate lets the handlers raise the event without a null check when
    /// no one has subscribed.
    /// </summary>
    public event EventHandler<PragueMessageArgs<ProfileBase>> ProfileStateChanged = delegate
    { };

    public event EventHandler<PragueMessageArgs<ProfileBase>> ProfileSettingsModified = delegate
    { };

    public event EventHandler<PragueMessageArgs<ProfileBase>> ProfileDeleted = delegate
    { };

    private void OnProfileStateChanged(object? sender, PragueMessageArgs<ProfileBase> pragueMessageArgs)
    {
      // Reading Message builds a lazily created payload here, before the name test.
      if (_profileNames.Contains(pragueMessageArgs.Message.name))
        ProfileStateChanged(sender, pragueMessageArgs);
    }

    private void OnProfileSettingsModified(object? sender, PragueMessageArgs<ProfileBase> pragueMessageArgs)
    {
      if (_profileNames.Contains(pragueMessageArgs.Message.name))
        ProfileSettingsModified(sender, pragueMessageArgs);
    }

    private void OnProfileDeleted(object? sender, PragueMessageArgs<ProfileBase> pragueMessageArgs)
    {
      if (_profileNames.Contains(pragueMessageArgs.Message.name))
        ProfileDeleted(sender, pragueMessageArgs);
    }

    private readonly ISet<string> _profileNames = new HashSet<string>();
  }
}
