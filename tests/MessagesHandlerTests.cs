/*
 * Exercises message delivery and deciding over a TaskManager whose step timer never fires, so the
 * only messages are those the tests send. ProfileProductEvents, ProfileProductEventsFilter and a
 * BasePragueMessagesHandler subclass are subscribed. Messages, or questions with shouldDecide set,
 * are sent through SendMessage. The tests check which handlers ran, on which thread, with which
 * message object, and what code the send returned. Handlers record into _hits or _received, and
 * UiThread's Pump and PumpUntil run the UI thread so that handlers queued there can execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.Pure.RestoreTool.InteropLayer.Settings;
using NorveVia.UI.Framework.Eka.NativeStructs;
using NorveVia.UI.Framework.Exceptions;
using Xunit;
using static NorveVia.Platform.NativeInterop.PragueMessageIdentifier;
using static NorveVia.Pure.RestoreTool.InteropLayer.Tests.UiThread;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Tests;

/// <summary>
/// Engine messages sent through the task-manager stand-in to the first commit's handlers.
/// </summary>
public class MessagesHandlerTests
{
    private const PragueMessageClass TaskManagerClass = PragueMessageClass.PM_MC_TASK_MANAGER;

    /// <summary>
    /// An infinite due time keeps Step from ever running, so no profile traffic mixes with the
    /// test's messages.
    /// </summary>
    private readonly TaskManager _engine = new TaskManager(Timeout.InfiniteTimeSpan);
    /// <summary>
    /// Tags of RecordingHandler listeners and deciders, in the order they ran; some tests compare
    /// that order.
    /// </summary>
    private readonly List<string> _hits = new();
    /// <summary>
    /// Each entry keeps the tag, the message args and the thread the handler ran on, for the thread
    /// check.
    /// </summary>
    private readonly List<(string Tag, PragueMessageArgs<ProfileBase> Args, Thread Thread)> _received = new();
    // Listeners are held weakly, so the test keeps its handlers alive.
    private readonly List<Delegate> _kept = new();

    public MessagesHandlerTests()
    {
        Use();
        // Without RegisterClient, SendMessage would call no handler and only return the args'
        // code.
        _engine.RegisterClient();
    }

    /// <summary>
    /// The message carries only a name; its state stays 0.
    /// </summary>
    private PragueErrorCode Send(PragueMessageIdentifier identifier, string profileName, bool shouldDecide = false) =>
        _engine.SendMessage(TaskManagerClass, identifier, new ProfileBase { name = profileName }, shouldDecide);

    /// <summary>
    /// Questions always name "Backup$1", so filters qualified with ProfileName.Backup match them.
    /// </summary>
    private PragueErrorCode Ask(PragueMessageIdentifier identifier) => Send(identifier, "Backup$1", true);

    private EventHandler<PragueMessageArgs<ProfileBase>> Record(string tag)
    {
        // Each call makes a new delegate, so removing Record(...) later removes a handler that was
        // never added.
        EventHandler<PragueMessageArgs<ProfileBase>> handler = (sender, args) => _received.Add((tag, args, Thread.CurrentThread));
        _kept.Add(handler);
        return handler;
    }

    [Fact]
    public void Each_profile_event_reaches_its_subscriber_on_the_ui_thread()
    {
        var events = new ProfileProductEvents(_engine);
        events.ProfileStateChanged += Record(nameof(PM_MT_PROFILE_STATE_CHANGED));
        events.ProfileCreated += Record(nameof(PM_MT_PROFILE_CREATED));
        events.ProfileDeleted += Record(nameof(PM_MT_PROFILE_DELETED));
        events.ProfileModified += Record(nameof(PM_MT_PROFILE_MODIFIED));
        events.ProfileSettingsModified += Record(nameof(PM_MT_PROFILE_SETTINGS_MODIFIED));
        var identifiers = new[] { PM_MT_PROFILE_STATE_CHANGED, PM_MT_PROFILE_CREATED, PM_MT_PROFILE_DELETED, PM_MT_PROFILE_MODIFIED, PM_MT_PROFILE_SETTINGS_MODIFIED };
        var sent = identifiers.ToDictionary(id => id, id => new ProfileBase { name = "Backup$1", state = (int)id });

        // Sending from another thread checks that delivery moves to the UI thread; Join ensures
        // all five sends are done before pumping.
        var engineThread = new Thread(() =>
        {
            foreach (var pair in sent)
            {
                _engine.SendMessage(TaskManagerClass, pair.Key, pair.Value, false);
            }
        });
        engineThread.Start();
        engineThread.Join();

        Assert.True(PumpUntil(() => _received.Count == identifiers.Length));
        foreach (var (tag, args, thread) in _received)
        {
            // The tag equals the identifier's name, so each message reached only the event for its
            // own identifier.
            Assert.Equal(tag, args.MessageIdentifier.ToString());
            // Assert.Same expects the very object that was sent, not a copy.
            Assert.Same(sent[args.MessageIdentifier], args.Message);
            // Every handler is expected to have run on the thread running the test, not on the
            // sending thread.
            Assert.Same(Thread.CurrentThread, thread);
        }

        // Removing a handler that was never added is expected to throw, not to be ignored.
        Assert.Throws<InvalidOperationException>(() => events.ProfileStateChanged -= Record("removed"));
    }

    [Fact]
    public void Listeners_get_the_messages_their_filter_matches_and_no_others()
    {
        var handler = new RecordingHandler(this);
        handler.Listen("class", TaskManagerClass, null);
        handler.Listen("identifier", null, PM_MT_PROFILE_STATE_CHANGED);
        handler.Listen("class+identifier", TaskManagerClass, PM_MT_PROFILE_STATE_CHANGED);
        handler.Listen("other identifier", null, PM_MT_PROFILE_CREATED);
        handler.Listen("backup", null, PM_MT_PROFILE_STATE_CHANGED, ProfileName.Backup);
        handler.Listen("restore", TaskManagerClass, null, ProfileName.Restore);
        handler.ListenTyped<ProfileBase>("typed profile", TaskManagerClass);
        handler.ListenTyped<Cfg>("typed cfg", TaskManagerClass);

        Send(PM_MT_PROFILE_STATE_CHANGED, "Backup$1");
        // A name that does not parse reaches no profile-qualified listener.
        Send(PM_MT_PROFILE_STATE_CHANGED, "Unknown$1");
        _engine.SendMessage(TaskManagerClass, PM_MT_PROFILE_MODIFIED, new Cfg(), false);

        // Traced: "class" matches all three sends; "identifier", "class+identifier" and "typed
        // profile" match the two ProfileBase sends; "backup" matches only "Backup$1"; "typed cfg"
        // matches only the Cfg; "other identifier" and "restore" match nothing; 11 hits in all.
        var expected = new[]
        {
            "class", "class", "class", "identifier", "identifier", "class+identifier", "class+identifier",
            "backup", "typed profile", "typed profile", "typed cfg",
        };
        Assert.True(PumpUntil(() => _hits.Count >= expected.Length));
        // Pumping a little longer lets any extra hit show up; the sorted comparison then ignores
        // delivery order.
        Pump(0.2);
        Assert.Equal(expected.OrderBy(hit => hit), _hits.OrderBy(hit => hit));
    }

    [Fact]
    public void A_question_goes_to_the_deciders_in_filter_order_until_one_changes_the_code()
    {
        var handler = new RecordingHandler(this);
        handler.Listen("listener", TaskManagerClass, null);
        handler.SetTypedDecider<Cfg>("cfg", RequestResult.Decided, null, PM_MT_PROFILE_STATE_CHANGED);
        handler.SetTypedDecider<ProfileBase>("passes on", RequestResult.NoDeciders, TaskManagerClass, PM_MT_PROFILE_STATE_CHANGED);
        handler.SetTypedDecider<ProfileBase>("times out", RequestResult.Timeout, TaskManagerClass, null);
        handler.SetAction("untyped", null, PM_MT_PROFILE_STATE_CHANGED);
        // The profile-qualified filters are the strictest, so their deciders come first.
        handler.SetTypedDecider<ProfileBase>("backup passes on", RequestResult.NoDeciders, TaskManagerClass, null, ProfileName.Backup);

        // NoDeciders leaves the code unchanged, so the question moves on; Timeout sets
        // EVS_S_MESSAGE_TIMEOUT and ends the search, so "untyped" never runs, and the Cfg decider
        // does not match a ProfileBase.
        Assert.Equal(PragueErrorCode.EVS_S_MESSAGE_TIMEOUT, Ask(PM_MT_PROFILE_STATE_CHANGED));
        Pump(0.2);
        // The plain "listener" is expected not to appear: listeners get no hit for a question.
        Assert.Equal(new[] { "backup passes on", "passes on", "times out" }, _hits);
    }

    [Fact]
    public void Action_deciders_claim_a_question_and_a_decided_one_is_skipped()
    {
        var handler = new RecordingHandler(this);
        handler.SetTypedAction<Cfg>("cfg", TaskManagerClass, PM_MT_PROFILE_CREATED);
        handler.SetTypedAction<ProfileBase>("typed", null, PM_MT_PROFILE_CREATED);
        handler.SetAction("untyped", null, PM_MT_PROFILE_DELETED);
        // A second handler on the same dispatcher sees the question already decided.
        new RecordingHandler(this).SetTypedDecider<ProfileBase>("late", RequestResult.Cancelled, TaskManagerClass, null);

        // The Cfg action does not match a ProfileBase message; the "typed" action claims the
        // question, and "late" is skipped.
        Assert.Equal(PragueErrorCode.ErrorHasBeenDecided, Ask(PM_MT_PROFILE_CREATED));
        Assert.Equal(PragueErrorCode.ErrorHasBeenDecided, Ask(PM_MT_PROFILE_DELETED));
        // Checked without pumping, so deciders are expected to run inside SendMessage on the
        // calling thread.
        Assert.Equal(new[] { "typed", "untyped" }, _hits);
    }

    [Theory]
    [InlineData(RequestResult.Decided, PragueErrorCode.ErrorHasBeenDecided)]
    [InlineData(RequestResult.Cancelled, PragueErrorCode.EVS_E_DECIDING_CANCELLED)]
    [InlineData(RequestResult.Timeout, PragueErrorCode.EVS_S_MESSAGE_TIMEOUT)]
    [InlineData(RequestResult.Abandoned, PragueErrorCode.EVS_S_SKIP_MESSAGE)]
    [InlineData(RequestResult.NoDeciders, PragueErrorCode.EVS_E_DISPATCHER_NO_DECIDING_LISTENERS)]
    public void Each_decider_result_maps_to_its_code(RequestResult result, PragueErrorCode expected)
    {
        // A single decider matched by class alone, so its result alone sets the returned code.
        new RecordingHandler(this).SetTypedDecider<ProfileBase>("decider", result, TaskManagerClass, null);

        Assert.Equal(expected, Ask(PM_MT_PROFILE_MODIFIED));
    }

    [Fact]
    public void A_question_without_deciders_or_with_an_unknown_result_is_not_decided()
    {
        var handler = new RecordingHandler(this);
        // No decider at all gives the same code as a decider that returns NoDeciders.
        Assert.Equal(PragueErrorCode.EVS_E_DISPATCHER_NO_DECIDING_LISTENERS, Ask(PM_MT_PROFILE_MODIFIED));

        handler.SetTypedDecider<ProfileBase>("unknown", (RequestResult)99, TaskManagerClass, null);
        // A result with no mapping is expected to throw out of SendMessage itself.
        Assert.Throws<UnexpectedValueException>(() => Ask(PM_MT_PROFILE_MODIFIED));
    }

    [Fact]
    public void The_profile_name_filter_passes_events_of_the_given_names_only()
    {
        var events = new ProfileProductEvents(_engine);
        var filter = new ProfileProductEventsFilter(events, new[] { "Backup$1", "Restore" });
        filter.ProfileStateChanged += Record("state");
        filter.ProfileSettingsModified += Record("settings");
        filter.ProfileDeleted += Record("deleted");

        // "backup$1" differs only in case and "Backup$2" only in instance, and the test expects
        // neither to pass; PM_MT_PROFILE_MODIFIED has no subscriber here.
        foreach (var name in new[] { "Backup$1", "backup$1", "Backup$2", "Restore" })
        {
            Send(PM_MT_PROFILE_STATE_CHANGED, name);
            Send(PM_MT_PROFILE_SETTINGS_MODIFIED, name);
            Send(PM_MT_PROFILE_DELETED, name);
            Send(PM_MT_PROFILE_MODIFIED, name);
        }

        // Traced: two passing names times three subscribed events gives 6.
        Assert.True(PumpUntil(() => _received.Count >= 6));
        Pump(0.2);
        Assert.Equal(new[] { "Backup$1", "Restore" }, _received.Select(r => r.Args.Message.name).Distinct());
        Assert.Equal(new[] { "deleted", "settings", "state" }, _received.Select(r => r.Tag).Distinct().OrderBy(tag => tag));
        Assert.Equal(6, _received.Count);

        // An empty name list, or a list containing a blank name, is expected to be rejected.
        Assert.Throws<ArgumentException>(() => new ProfileProductEventsFilter(events, new string[0]));
        Assert.Throws<ArgumentException>(() => new ProfileProductEventsFilter(events, new[] { "Backup$1", " " }));
        // Keeps the filter reachable until the end, so it is not collected while its events are
        // still expected.
        GC.KeepAlive(filter);
    }

    /// <summary>
    /// A subclass registers listeners and deciders, as the engine's message handlers do.
    /// </summary>
    private sealed class RecordingHandler : BasePragueMessagesHandler
    {
        /// <summary>
        /// Registers the handler on the test's TaskManager, which is the dispatcher that sends the
        /// messages.
        /// </summary>
        public RecordingHandler(MessagesHandlerTests test) : base(test._engine)
        {
            _test = test;
        }

        public void Listen(string tag, PragueMessageClass? messageClass, PragueMessageIdentifier? identifier, ProfileName? profileName = null)
        {
            // An untyped listener receives every matching message, whatever its structure type.
            EventHandler<PragueMessageArgs> handler = (sender, args) => _test._hits.Add(tag);
            _test._kept.Add(handler);
            AddMessageHandler(new MessageFilter(messageClass, identifier, profileName), handler);
        }

        public void ListenTyped<T>(string tag, PragueMessageClass? messageClass) where T : class, IUnknownStruct
        {
            EventHandler<PragueMessageArgs<T>> handler = (sender, args) => _test._hits.Add(tag);
            _test._kept.Add(handler);
            AddTypedMessageHandler(new MessageFilter(messageClass), handler);
        }

        /// <summary>
        /// An action decider takes no message and returns no result; the tests expect such an
        /// action to claim a question as decided.
        /// </summary>
        public void SetAction(string tag, PragueMessageClass? messageClass, PragueMessageIdentifier? identifier) =>
            SetDecider(new MessageFilter(messageClass, identifier), () => _test._hits.Add(tag));

        public void SetTypedAction<T>(string tag, PragueMessageClass? messageClass, PragueMessageIdentifier? identifier) where T : class, IUnknownStruct =>
            SetDecider<T>(new MessageFilter(messageClass, identifier), message => _test._hits.Add(tag));

        /// <summary>
        /// Returns the given result unchanged, so a test chooses each decider's outcome.
        /// </summary>
        public void SetTypedDecider<T>(string tag, RequestResult result, PragueMessageClass? messageClass, PragueMessageIdentifier? identifier, ProfileName? profileName = null) where T : class, IUnknownStruct =>
            SetDecider<T>(new MessageFilter(messageClass, identifier, profileName), message =>
            {
                _test._hits.Add(tag);
                return result;
            });

        private readonly MessagesHandlerTests _test;
    }
}
