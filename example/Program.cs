/*
 * Drives one profile through a whole run with ProfileHelper. It points the UI dispatcher at this
 * thread and builds a TaskManager that steps every 300 ms, holding profile "Backup$1" with 10
 * files. ProfileHelper is wired to that TaskManager through ProfileProductEvents, an
 * IdleStateProvider and a tracer. The run, the rename and the deletion are each awaited with
 * PumpUntil, which keeps this thread's dispatcher running so that timers and work queued on it can
 * run while the script waits.
 */
using System;
using System.Windows.Threading;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.Pure.RestoreTool.InteropLayer;
using NorveVia.Pure.RestoreTool.InteropLayer.Settings;
using NorveVia.UI.Core.Navigation;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Threading.Dispatchers;

// Runs one backup profile on the task-manager stand-in, from start to finish, then renames and deletes it.
UiDispatcher.Current = Dispatcher.CurrentDispatcher;

var taskManager = new TaskManager(TimeSpan.FromMilliseconds(300));
// The name "Documents" is what the rename below changes and what its wait compares against.
var settings = new Cfg { settings = new FileSyncProfile { StorageGUID = Guid.NewGuid(), Backup = new BackupInfo { ID = 1, Name = "Documents" } } };
// AddProfile stores a deep copy of settings, so later changes to this Cfg object do not reach the
// stored profile.
taskManager.AddProfile("Backup$1", settings, totalFiles: 10);
// While unregistered, SendMessage calls no handler, so the PM_MT_PROFILE_CREATED raised by
// AddProfile above went unheard.
taskManager.RegisterClient();

var productEvents = new ProfileProductEvents(taskManager);
// Created after UiDispatcher.Current is set, since its constructor starts a one-second timer on
// that dispatcher; the user counts as idle after five minutes without input.
var idleStateProvider = new IdleStateProvider(TimeSpan.FromMinutes(5));
// With traceOwner false, the prefix is just "[Example] " and the owner is not used.
var tracer = ComponentTracer.Get("Example", taskManager, false);
var helper = new ProfileHelper(taskManager, productEvents, "Backup$1", tracer, idleStateProvider);

helper.ProfileStateChanged += (name, oldState, newState) => Console.WriteLine($"{name}: {oldState} -> {newState}");
helper.StatisticsChanged += (sender, args) =>
    Console.WriteLine($"statistics: {helper.Statistics.FilesProcessed}/{helper.Statistics.TotalFiles} files, {helper.Statistics.Completion}%");
helper.SettingsModified += (sender, args) => Console.WriteLine("settings modified");

Console.WriteLine($"Backup$1 state: {helper.State}");
helper.Start();
// TaskManager counts one file per step and finishes on the tenth, about 3 s in; PumpUntil gives up
// silently after 10 s, so the lines below still print if the run never finishes.
PumpUntil(() => helper.State.IsFinished());
var statistics = helper.Statistics;
Console.WriteLine($"finished: {statistics.FilesProcessed} files, {statistics.Completion}%, last error {helper.LastError}, " +
                  $"took {DateTime.FromFileTimeUtc(statistics.FinishTime) - DateTime.FromFileTimeUtc(statistics.StartTime)}");

var cfg = helper.GetSettings();
((FileSyncProfile)cfg.settings).Backup.Name = "Documents (renamed)";
Console.WriteLine($"ApplySettings: {helper.ApplySettings(cfg)}");
// If the name never changes, the wait ends after 10 s and the old name is printed.
PumpUntil(() => ((FileSyncProfile)helper.GetSettings().settings).Backup.Name != "Documents");
Console.WriteLine($"backup name: {((FileSyncProfile)helper.GetSettings().settings).Backup.Name}");

helper.DeleteProfile();
PumpUntil(() => helper.IsProfileDeleted);
Console.WriteLine($"IsProfileDeleted: {helper.IsProfileDeleted}");
// After Unregister, TaskManager delivers no further messages.
taskManager.Unregister();

// Runs the UI dispatcher until the condition holds or ten seconds pass.
static void PumpUntil(Func<bool> condition)
{
    var frame = new DispatcherFrame();
    var deadline = DateTime.UtcNow.AddSeconds(10);
    // At Background priority the check runs below normal work; it clears frame.Continue once the
    // condition holds or the deadline has passed.
    var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Background,
        (sender, args) => frame.Continue = !condition() && DateTime.UtcNow < deadline, Dispatcher.CurrentDispatcher);
    timer.Start();
    // Runs a nested message loop, which returns only when the timer clears Continue.
    Dispatcher.PushFrame(frame);
    // Stops the timer so it does not keep firing after the frame has ended.
    timer.Stop();
}
