using System;
using System.Windows.Threading;
using NorveVia.UI.Framework.Threading.Dispatchers;
using Xunit;

// Tests share the static UI dispatcher, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorveVia.Pure.RestoreTool.InteropLayer.Tests;

/// <summary>
/// Makes the test's thread the UI thread and pumps its dispatcher.
/// </summary>
internal static class UiThread
{
    public static void Use() => UiDispatcher.Current = Dispatcher.CurrentDispatcher;

    /// <summary>
    /// Pumps until the condition holds or the timeout passes; returns the condition.
    /// </summary>
    public static bool PumpUntil(Func<bool> condition, double timeoutSeconds = 10)
    {
        var frame = new DispatcherFrame();
        var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(10), DispatcherPriority.Background,
            (sender, args) => frame.Continue = !condition() && DateTime.UtcNow < deadline, Dispatcher.CurrentDispatcher);
        timer.Start();
        Dispatcher.PushFrame(frame);
        timer.Stop();
        return condition();
    }

    public static void Pump(double seconds) => PumpUntil(() => false, seconds);
}
