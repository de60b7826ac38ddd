/*
 * Queues an action on the UI dispatcher at Normal priority and returns without waiting for it.
 */
using System;
using System.Windows.Threading;
using NorveVia.UI.Framework.Threading.Dispatchers;

namespace NorveVia.UI.Framework.Threading.Executing;

public static class Executers
{
    public static void InUiAsync(Action action)
    {
        UiDispatcher.Current.BeginInvoke(DispatcherPriority.Normal, action);
    }
}
