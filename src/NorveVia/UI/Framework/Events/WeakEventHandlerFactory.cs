using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace NorveVia.UI.Framework.Events;

public static class WeakEventHandlerFactory
{
    /// <summary>
    /// Returns a delegate of the same type that holds the handler's target weakly; once the target is
    /// collected, the next call hands the wrapper to unregister instead.
    /// </summary>
    public static TDelegate Wrap<TDelegate>(TDelegate handler, Action<TDelegate> unregister) where TDelegate : Delegate
    {
        if (handler?.Target is null)
        {
            return handler;
        }

        var weakHandler = new WeakHandler<TDelegate>(handler, unregister);
        // (object, object) accepts any reference-type event arguments by contravariance.
        var wrapper = (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), weakHandler, typeof(WeakHandler<TDelegate>).GetMethod(nameof(WeakHandler<TDelegate>.Invoke)));
        weakHandler.Wrapper = wrapper;
        return wrapper;
    }

    private sealed class WeakHandler<TDelegate> where TDelegate : Delegate
    {
        public WeakHandler(TDelegate handler, Action<TDelegate> unregister)
        {
            _target = new WeakReference(handler.Target);
            _method = handler.Method;
            _unregister = unregister;
        }

        public TDelegate Wrapper { get; set; }

        public void Invoke(object sender, object e)
        {
            var target = _target.Target;
            if (target is null)
            {
                _unregister(Wrapper);
                return;
            }

            try
            {
                _method.Invoke(target, new[] { sender, e });
            }
            catch (TargetInvocationException exception) when (exception.InnerException is not null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }

        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly Action<TDelegate> _unregister;
    }
}
