// Stand-in for the user32 wrapper: Linux has no GetLastInputInfo, so the last input is the time this
// class loaded until SimulateInput moves it to now.
using System;
using System.Threading;

namespace NorveVia.UI.Framework.NativeMethods.Api.User32;

public static class User32Dll
{
    private static int _lastInputTick = Environment.TickCount;

    /// <summary>
    /// The Environment.TickCount of the user's last input.
    /// </summary>
    public static int GetLastInputTick() => Volatile.Read(ref _lastInputTick);

    public static void SimulateInput() => Volatile.Write(ref _lastInputTick, Environment.TickCount);
}
