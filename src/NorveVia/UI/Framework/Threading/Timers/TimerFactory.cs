/*
 * Builds timers that tick on the UI thread: a DispatcherTimer bound to UiDispatcher.Current is
 * wrapped, so callers see only Start and Stop.
 */
using System;
using System.Windows.Threading;
using NorveVia.UI.Framework.Threading.Dispatchers;

namespace NorveVia.UI.Framework.Threading.Timers;

public static class TimerFactory
{
    /// <summary>
    /// A stopped timer that calls tick on the UI thread.
    /// </summary>
    public static ITimer CreateOnUi(Action tick, TimeSpan interval)
    {
        // Binding to UiDispatcher.Current makes ticks run on that dispatcher's thread, whichever
        // thread creates the timer; ticks arrive only while that dispatcher runs.
        var timer = new DispatcherTimer(DispatcherPriority.Normal, UiDispatcher.Current) { Interval = interval };
        // The lambda drops sender and args, so tick takes no parameters.
        timer.Tick += (sender, args) => tick();
        return new UiTimer(timer);
    }

    private sealed class UiTimer : ITimer
    {
        public UiTimer(DispatcherTimer timer)
        {
            _timer = timer;
        }

        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();

        private readonly DispatcherTimer _timer;
    }
}
