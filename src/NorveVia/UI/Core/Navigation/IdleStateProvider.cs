using System;
using NorveVia.UI.Framework.NativeMethods.Api.User32;
using NorveVia.UI.Framework.Threading.Timers;

namespace NorveVia.UI.Core.Navigation;

/// <summary>
/// Checks once a second, on the UI thread, whether the user's last input is older than the idle
/// timeout, and raises IdleStarted or IdleStopped when that changes.
/// </summary>
public sealed class IdleStateProvider
{
    public IdleStateProvider(TimeSpan idleTimeout)
    {
        _idleTimeout = idleTimeout;
        _timer = TimerFactory.CreateOnUi(OnTimerTick, TimeSpan.FromSeconds(1));
        _timer.Start();
    }

    public event EventHandler IdleStarted = (sender, args) => { };

    public event EventHandler IdleStopped = (sender, args) => { };

    public bool IsIdle { get; private set; }

    private void OnTimerTick()
    {
        // Tick counts wrap around, so the difference is taken unchecked.
        var sinceLastInput = TimeSpan.FromMilliseconds(unchecked(Environment.TickCount - User32Dll.GetLastInputTick()));
        var isIdle = sinceLastInput >= _idleTimeout;
        if (isIdle == IsIdle)
        {
            return;
        }

        IsIdle = isIdle;
        (isIdle ? IdleStarted : IdleStopped)(this, EventArgs.Empty);
    }

    private readonly TimeSpan _idleTimeout;
    private readonly ITimer _timer;
}
