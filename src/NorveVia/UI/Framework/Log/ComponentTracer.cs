using System;
using System.Diagnostics;

namespace NorveVia.UI.Framework.Log;

/// <summary>
/// Writes through System.Diagnostics.Trace, prefixed with the component (and the owner's type), as
/// far as the "ComponentTracer" switch allows. Never throws, since finalizers call it.
/// </summary>
public sealed class ComponentTracer
{
    private static readonly TraceSwitch Switch = new TraceSwitch(nameof(ComponentTracer), "Component trace level", nameof(TraceLevel.Info));

    private ComponentTracer(string prefix)
    {
        _prefix = prefix;
    }

    public static bool CanTraceInfo => Switch.TraceInfo;

    public static bool CanTraceError => Switch.TraceError;

    public static ComponentTracer Get(string component, object owner, bool traceOwner)
    {
        return new ComponentTracer(traceOwner ? $"[{component}] {owner?.GetType().Name}: " : $"[{component}] ");
    }

    public void TraceInformation(string message)
    {
        if (CanTraceInfo)
        {
            Write(text => Trace.TraceInformation(text), message);
        }
    }

    public void TraceWarning(string message)
    {
        if (Switch.TraceWarning)
        {
            Write(text => Trace.TraceWarning(text), message);
        }
    }

    public void TraceError(string message)
    {
        if (CanTraceError)
        {
            Write(text => Trace.TraceError(text), message);
        }
    }

    private void Write(Action<string> write, string message)
    {
        try
        {
            write(_prefix + message);
        }
        catch (Exception)
        {
            // Tracing must never break the caller.
        }
    }

    private readonly string _prefix;
}
