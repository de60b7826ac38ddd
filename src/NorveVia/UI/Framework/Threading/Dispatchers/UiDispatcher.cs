using System.Windows.Threading;

namespace NorveVia.UI.Framework.Threading.Dispatchers;

public static class UiDispatcher
{
    private static readonly object Locker = new object();
    private static Dispatcher _current;

    /// <summary>
    /// The UI thread's dispatcher; unless set, that of the first thread that reads it.
    /// </summary>
    public static Dispatcher Current
    {
        get
        {
            lock (Locker)
            {
                return _current ??= Dispatcher.CurrentDispatcher;
            }
        }
        set
        {
            lock (Locker)
            {
                _current = value;
            }
        }
    }
}
