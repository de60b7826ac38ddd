/*
 * Central exception handling for a WPF client: it routes caught exceptions to logging or message
 * boxes, writes native crash dumps, and ends the process with Environment.FailFast when a failure
 * is judged fatal. InitExceptionSignaturesConfig must run first, because most paths read _config
 * without a null check, and InitHandlers then hooks task, first-chance, guard and localization
 * events into the same pipeline. Shared static flags stop processing while a fatal startup failure
 * is being handled or after Disable. A bag of weak references records dumped exceptions so that
 * one exception, or an outer exception wrapping it, does not produce a second dump.
 */
namespace NorveVia.UI.Core
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Threading.Tasks;
    using System.Windows;

    using NorveVia.UI.Core.Exceptions;
    using NorveVia.UI.Core.Exceptions.Diagnostics;
    using NorveVia.UI.Core.Exceptions.Enums;
    using NorveVia.UI.Core.Log;
    using NorveVia.UI.Framework.Log;

    using NorveVia.UI.Core.Extensions;
    using NorveVia.UI.Framework.Extensions.Exceptions;
    using NorveVia.UI.Framework.Extensions.Enumerables;
    using NorveVia.UI.Framework.Guards;

    using NorveVia.UI.Framework.IoC;

    using NorveVia.UI.Core.Localization.Engine;
    using NorveVia.UI.Core.Localization.Resources;

    using NorveVia.UI.Framework.NativeMethods.Api.User32;
    using NorveVia.UI.Framework.NativeMethods.Api.User32.Enums;

    using NorveVia.Platform.NativeInterop;

    using NorveVia.UI.Core.Services;

    using NorveVia.UI.Framework.SystemInfo;

    using NorveVia.UI.Core.Eka;
    using NorveVia.UI.Framework.Eka.NativeMethods.Dumpwriter;
    using NorveVia.UI.Framework.Eka.NativeMethods.Dumpwriter.Structs;

    public static class ExceptionPolicy
    {
        /// <summary>
        /// To avoid multiple executions.
        /// </summary>
        private static bool _isProcessingFatalException;

        /// <summary>
        /// Handling disabled.
        /// </summary>
        private static bool _isDisabled;

        /// <summary>
        /// Handled dumped exceptions
        /// </summary>
        private static readonly ConcurrentBag<WeakReference> DumpedExceptions = new ConcurrentBag<WeakReference>();

        /// <summary>
        /// Contains custom logic to checkout exceptions.
        /// </summary>
        private static IExceptionSignaturesConfig _config;

        private static readonly ComponentTracer Tracer = ComponentTracer.Get(CoreTraceComponents.Exception);
        /// <summary>
        /// Created only on first use, which happens only when BSOD events are enabled and the
        /// exception is a Win32Exception.
        /// </summary>
        private static readonly Lazy<BsodOnExceptionDecider> _bsodDecider = new Lazy<BsodOnExceptionDecider>(() => new BsodOnExceptionDecider());

        /// <summary>
        /// Result of WasExceptionDumped: the exception itself was recorded, or one of its
        /// InnerException chain was recorded.
        /// </summary>
        private enum ExceptionDumpedState
        {
            NotDumped,
            DumpedItself,
            InnerDumped
        }

        public static void InitExceptionSignaturesConfig(IExceptionSignaturesConfig config)
        {
            _config = config;
        }

        public static void ProcessExceptionInService(Exception exception, string messageToLog = null)
        {
            // ReThrowIfCritical runs first; if it throws, ProcessException is never reached and
            // the exception leaves this method.
            exception.ReThrowIfCritical();
            ProcessException(exception, messageToLog);
        }

        public static void ProcessExceptionInViewModel(this Exception exception, string messageToLog = null)
        {
            exception.ReThrowIfCritical();
            ProcessException(exception, messageToLog);
        }

        public static void ProcessExceptionInView(this Exception exception, string messageToLog = null)
        {
            exception.ReThrowIfCritical();
            ProcessException(exception, messageToLog);
        }

        public static void ProcessExceptionInEventHandler(this Exception exception)
        {
            CommonExceptionPolicy.ProcessExceptionInEventHandler(exception);
        }

        /// <summary>
        /// Shows a localized message followed by the text of the exception, with the localized
        /// product name as caption; it does not log or dump.
        /// </summary>
        public static void ProcessExceptionWithMessage(this Exception exception, string messageKey, string messageScope = "Common")
        {
            exception.ArgumentIsNotNull();
            messageKey.ArgumentIsNotNullOrWhiteSpace();

            exception.ReThrowIfCritical();
            // AggregateException entries are dropped because they only wrap others; for an
            // AggregateException holding two exceptions, the box shows the two inner messages on
            // separate lines.
            string exceptionMessage = string.Join(Environment.NewLine, exception.GetFlattenExceptionList().Where(e => !(e is AggregateException)).Select(e => e.Message));
            MessageBox.Show(LocalizedResourcesProvider.GetResourceString(messageKey, messageScope) + Environment.NewLine + exceptionMessage,
                            LocalizedResourcesProvider.GetResourceString("ProductName", "Common"));
        }

        public static void ProcessExceptionOnStartApplication(this Exception exception, string messageToLog = null)
        {
            exception.ArgumentIsNotNull();

            // A second call while one is in progress, or any call after Disable, returns at once.
            if (_isProcessingFatalException || _isDisabled)
            {
                return;
            }

            _isProcessingFatalException = true;

            // The exception pointers and the current stack are captured before any further work,
            // so the dump and the signature checks describe this failure.
            var exceptionPointers = Marshal.GetExceptionPointers();
            var stackTrace        = Environment.StackTrace;

            Tracer.TraceError($"Exception on application startup: {exception};{Environment.NewLine}current stacktrace: {stackTrace}");

            // Skippable startup exceptions reset the flag so that later exceptions are processed
            // normally.
            if (ShouldSkipExceptionOnStartApplication(exception, stackTrace))
            {
                _isProcessingFatalException = false;
                Trace.TraceWarning($"Exception {exception.GetType()} is not critical, skipping fail fast");
                return;
            }
            // This path keeps the flag set; FailFast ends the process without running finally
            // blocks, so the return after it is never reached.
            if (ShouldTerminateWithoutDumpOnStartApplicationException(stackTrace))
            {
                Tracer.TraceWarning("Application cannot start due to system or external component errors.");
                Trace.Flush();
                Environment.FailFast("Terminate on critical exception", exception);
                return;
            }


            ExceptionsDiagnostics.TryWriteInfoForException(exception);

            // Recorded before the dump so the first-chance handler does not dump the same
            // exception again.
            AddExceptionToDumped(exception);
            // A failed dependency resolution caused by the native interop layer writes a service
            // dump and raises a custom error; any other failure writes a full dump from the
            // captured pointers.
            if (ShouldWriteAggregatedGuiAndServiceDumps(exception, out var errorTitle, out var errorDescription))
            {
                var customErrorParams = new CustomErrorParams()
                {
                    Title       = errorTitle,
                    Description = errorDescription,
                    IsManual    = false
                };
                DumpWriterDll.WriteServiceDump(ref customErrorParams);
                DumpWriterDll.RaiseCustomError(ref customErrorParams);
            }
            else
            {
                DumpWriterDll.WriteFullDumpEx(exceptionPointers);
            }
            Environment.FailFast("Terminate on fatal exception on start application", exception);
        }

        private static bool ShouldWriteAggregatedGuiAndServiceDumps(Exception exception, out string errorTitle, out string errorDescription)
        {
            errorTitle       = null;
            errorDescription = null;
            // Only ResolutionFailedException qualifies; the innermost exception's stack must then
            // mention the native interop namespace, compared with case-sensitive ordinal matching.
            if (!(exception is ResolutionFailedException))
            {
                return false;
            }

            var baseException = exception.GetBaseException();
            var stackTrace    = baseException.StackTrace;
            if (stackTrace == null || stackTrace.IndexOf("NorveVia.Platform.NativeInterop", StringComparison.Ordinal) < 0)
            {
                return false;
            }

            errorDescription = DumpWriterService.CreateDumpDescription(baseException);
            // The title carries a CRC-32 of the description, so identical failures get identical
            // titles; it ends with a null character.
            errorTitle       = $"GUI start failed on NativeInterop call 0x{Crc32.ComputeHash(errorDescription)}\0";
            return true;
        }

        private static bool ShouldTerminateWithoutDumpOnStartApplicationException(string stackTrace)
        {
            // Reads the flag from HKLM under the product data path; the default 1 is returned when
            // the value is missing, and null when the key itself is missing, which is also treated
            // as 1.
            string registryPath = $@"{Microsoft.Win32.Registry.LocalMachine}\{NativeConstants.ProductDataRegistryPath}";
            object value = Microsoft.Win32.Registry.GetValue(registryPath, "IsServiceUsingLatestBinaries", 1);

            if (value == null)
            {
                Tracer.TraceError("Key path " + registryPath + " was not found in registry. Can't obtain its child value " +
                                  "IsServiceUsingLatestBinaries, and so, ignore dump.");
                value = 1;
            }

            try
            {
                // A value of 0 means terminate without a dump; a value that cannot be converted,
                // such as a non-numeric string, also ends in terminate without a dump through the
                // catch.
                int flag = Convert.ToInt32(value);
                if (flag == 0)
                {
                    Tracer.TraceWarning("Ignore dump due to registry value IsServiceUsingLatestBinaries = 0.");
                    return true;
                }

                // With a non-zero flag, the decision falls to the configured stack-trace
                // exclusions.
                return _config.IsExceptionScopeExcludedFromDumps(ExceptionConfigScope.StackTrace, stackTrace);
            }
            catch
            {
                Tracer.TraceError("Registry value IsServiceUsingLatestBinaries can not be converted to int. The value " +
                                  $"is '{value}'. Have no idea about version of binaries. Ignore dump.");
                return true;
            }
        }

        private static bool ShouldSkipExceptionOnStartApplication(Exception exception, string stackTrace)
        {
            // Reflection wrappers are unwrapped, and the inner exception's own stack trace
            // replaces the current one for the exclusion check.
            if (exception is TargetInvocationException)
            {
                exception = exception.UnwrapExceptionIfNecessary();
                stackTrace = exception.StackTrace;
            }

            // Both conditions are required: the type must be a configuration, IO or access error,
            // and the configuration must exclude it from dumps.
            return (exception is ConfigurationErrorsException || exception is IOException || exception is UnauthorizedAccessException) 
                    && _config.IsExceptionExcludedFromDumps(exception, stackTrace);
        }

        /// <summary>
        /// Returns true when the exception was handled, including when a fatal startup failure is
        /// already in progress (isFatalError then true). Returns false only when processing failed
        /// and reporting that failure also threw.
        /// </summary>
        public static bool TryProcessApplicationException(this Exception exception, out bool isFatalError)
        {
            exception.ArgumentIsNotNull();

            if (_isProcessingFatalException)
            {
                isFatalError = true;
                return true;
            }

            isFatalError = false;
            try
            {
                ExceptionsDiagnostics.TryWriteInfoForException(exception);
                ProcessException(exception);
            }
            catch (Exception innerException)
            {
                // Any failure inside processing makes the result fatal, and both exceptions are
                // reported to the user.
                isFatalError = true;

                try
                {
                    ProcessSecondaryExceptionInService(exception, innerException);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        public static void InitHandlers()
        {
            // After Disable nothing is subscribed, so exceptions reach only explicit calls, which
            // also return early.
            if (_isDisabled)
            {
                return;
            }

            TaskScheduler.UnobservedTaskException += ProcessTaskException;
            AppDomain.CurrentDomain.FirstChanceException += ProcessFirstChanceException;
            Guard.GuardFailed += ProcessGuardException;
            // Removing before adding keeps a single subscription to the localization event when
            // InitHandlers is called more than once.
            Localization.Engine.ExceptionPolicy.ExceptionOccurred -= ProcessExceptionInLocExtension;
            Localization.Engine.ExceptionPolicy.ExceptionOccurred += ProcessExceptionInLocExtension;
        }

        public static void Disable()
        {
            _isDisabled = true;
            // Unsubscribes the same four handlers InitHandlers attaches; the flag is set first so
            // a handler already running returns early.
            TaskScheduler.UnobservedTaskException -= ProcessTaskException;
            AppDomain.CurrentDomain.FirstChanceException -= ProcessFirstChanceException;
            Guard.GuardFailed -= ProcessGuardException;
            Localization.Engine.ExceptionPolicy.ExceptionOccurred -= ProcessExceptionInLocExtension;
        }

        private static void ProcessTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed keeps the runtime's unobserved-task escalation from
            // applying; the exception is then processed like any other.
            e.SetObserved();
            ProcessException(e.Exception);
        }

        [SecurityCritical]
        private static void ProcessFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // FirstChanceException fires for every thrown exception, even ones caught later, so
            // this handler is strict about when it does work.
            if (_isProcessingFatalException)
            {
                return;
            }

            var exception = e.Exception;

            // An exception already dumped itself returns before logging or any termination check;
            // one whose inner exception was dumped still goes through the termination checks
            // below.
            var dumpState = WasExceptionDumped(exception);
            if (dumpState == ExceptionDumpedState.DumpedItself)
            {
                return;
            }

            var stackTrace = Environment.StackTrace;
            Tracer.TraceError($"First chance exception: {exception};{Environment.NewLine}current stacktrace: {stackTrace}");

            // Terminate when application has Win7-specific error.
            if (OperatingSystemInfo.IsWin7 && _config.IsExceptionWin7Specific(exception, stackTrace))
            {
                Environment.FailFast("Terminate on Windows 7 specific error.", exception);
            }

            // Terminate on shutting down of the current session.
            if (User32Dll.GetSystemMetrics(SystemMetric.SM_SHUTTINGDOWN) != 0)
            {
                Environment.FailFast("Terminate on shutting down of the current session", exception);
            }

            // Terminate during system shutting down.
            if (exception is COMException comException && comException.ErrorCode == unchecked((int)0x8007045B))
            {
                Environment.FailFast("A system shutdown is in progress.", exception);
            }
            
            if (dumpState != ExceptionDumpedState.NotDumped)
            {
                // To not write several dumps when current or inner exception was dumped by current or inner policies.
                return;
            }

            var type = exception.GetType();

            // Dump decisions use the unwrapped exception, while the recorded and diagnosed
            // exception is the original one.
            var unwrappedException = exception.UnwrapExceptionIfNecessary();
            GenerateBsodEventIfNecessary(unwrappedException, stackTrace);

            // A dump does not always end the process: release builds continue unless the exception
            // is critical, and non-release builds always fail fast.
            if (ShouldWriteDumpOnFirstChanceException(unwrappedException, stackTrace, out var isKnownException))
            {
                Tracer.TraceWarning($"Writing dump on first chance exception: {type}");

                ExceptionsDiagnostics.TryWriteInfoForException(exception);

                AddExceptionToDumped(exception);
                // Pointers are taken inside the handler, so the dump reflects the thread state at
                // the throw.
                DumpWriterDll.WriteFullDumpEx(Marshal.GetExceptionPointers());

                if (exception.IsCritical() || !NativeConstants.IsReleaseMode)
                {
                    Environment.FailFast("Terminate on critical exception", exception);
                }
                else
                {
                    Trace.TraceWarning($"Exception {type} is not critical, skipping fail fast");
                }
            }
            else
            {
                Tracer.TraceWarning($"Skipping dump writing on first chance exception: {type}");
                if (!isKnownException)
                {
                    // unknown exceptions only have stack trace in the diags logs, while known ones also have exception data and additional scoping info
                    ExceptionsDiagnostics.TryWriteInfoForException(exception);
                }
            }
        }

        /// <summary>
        /// Checks if a <see cref="Win32Exception"/> comes from a stack trace that matches the known BSOD signatures
        /// (for example, when some dll blocks WPF initialization). In that case a BSOD event is produced.
        /// </summary>
        private static bool GenerateBsodEventIfNecessary(Exception exception, string stackTrace)
        {
            // The conditions are checked in order, so the lazy decider is built only when the
            // first two hold. The return value is not used by the caller.
            if (_config.IsGeneratingBsodEventRequired && exception is Win32Exception && _bsodDecider.Value.ShouldGenerateBsod(stackTrace))
            {
                BsodInitiator.GenerateBsod();
                return true;
            }

            return false;
        }

        private static bool ShouldWriteDumpOnFirstChanceException(Exception exception, string stackTrace, out bool isKnownException)
        {
            // Exceptions excluded by type count as unknown and never get a dump; for all others
            // the signature exclusions decide.
            if (!_config.IsFirstChanceExceptionExcludedFromDumpsByType(exception))
            {
                isKnownException = true;

                var shouldWriteDump = !_config.IsExceptionExcludedFromDumps(exception, stackTrace);

                switch (exception)
                {
                    // These cases also match derived types, for example ObjectDisposedException
                    // through InvalidOperationException.
                    case NullReferenceException _:
                    case AccessViolationException _:
                    case InvalidOperationException _:
                        // XAML related errors may disable custom skin. Write dump if custom skin rollback is not supported.
                        return shouldWriteDump && ShouldWriteDumpOnCustomSkinException(exception, stackTrace);
                    case OutOfMemoryException _:
                        // 536870912 bytes is 512 MiB: in release builds an out-of-memory exception
                        // is dumped only when the managed heap has reached that size.
                        return shouldWriteDump && (GC.GetTotalMemory(false) >= 536870912L
                                                   || !NativeConstants.IsReleaseMode);
                    // ArgumentNullException and ArgumentOutOfRangeException fall here too; the
                    // full ToString text, message and inner exceptions included, is also checked
                    // against the exclusions.
                    case ArgumentException _:
                        return shouldWriteDump && !_config.IsExceptionExcludedFromDumps(exception, exception.ToString())
                               && ShouldWriteDumpOnCustomSkinException(exception, stackTrace);
                    case DevelopmentStateException _:
                        // Ignores the exclusion configuration entirely: dumped in every
                        // non-release build and never in release.
                        return !NativeConstants.IsReleaseMode;
                    default:
                        return shouldWriteDump;
                }
            }

            isKnownException = false;
            return false;
        }

        /// <summary>
        /// WPF exceptions may be caused by custom skin invalid changes.
        /// If the latest change is the custom skin, only 1 dump is produced - after this, custom skin will be deactivated and even this dump won't be written.
        /// If in the product configuration rollback after deactivating skin is not enabled, exception can be thrown from skin changes too, and there will
        /// be no dump of first custom skin exception, while this dump may be helpful.
        /// </summary>
        private static bool ShouldWriteDumpOnCustomSkinException(Exception exception, string stackTrace)
        {
            // Returns true without side effects when rollback is unsupported or the stack is not
            // XAML-related. Otherwise it asks the skins switch to disable the custom skin and
            // dumps only if that call returns false.
            return !(_config.IsCustomSkinRollbackOnFailSupported && IsXamlRelatedException(stackTrace))
                || !LocalizationPropertiesManager.CustomSkinsSwitch.DisableCustomSkinDueToException(exception);
        }

        private static bool IsXamlRelatedException(string stackTrace)
        {
            // Plain case-sensitive substring checks, so any stack frame containing one of these
            // words counts, such as UIElement3D.
            return stackTrace.Contains("Xaml") || stackTrace.Contains("Style") || stackTrace.Contains("UIElement")
                   || stackTrace.Contains("FrameworkElement") || stackTrace.Contains("DependencyObject");
        }
        

        private static void ProcessSecondaryExceptionInService(Exception exception, Exception secondaryException)
        {
            // The secondary failure is listed first, then the original, separated by a blank line.
            var exceptionMessage = $"{secondaryException}\n\n{exception}";
            try
            {
                // When window is open, MessageBox.Show creates invalid focused state and as result we cannot close the window.
                // Also if window is not maximized - MessageBox is not displayed.
                foreach (var window in Application.Current.Windows)
                {
                    ((Window)window).Close();
                }
            }
            finally
            {
                // Shown from finally, so the message still appears if closing a window throws;
                // that exception then propagates, and TryProcessApplicationException returns
                // false.
                MessageBox.Show(exceptionMessage);
            }
        }

        private static void ProcessExceptionInLocExtension(LocExtensionExceptionHandledEventArgs e)
        {
            // Marked handled before processing, yet a critical exception is still rethrown
            // afterwards, so it propagates out of the event.
            e.Handled = true;

            ProcessException(e.Exception, e.Description);
            e.Exception.ReThrowIfCritical();
        }

        private static void ProcessException(Exception exception, string message = null)
        {
            exception.ArgumentIsNotNull();

            // Do nothing when processing fatal exception or policy is disabled.
            if (_isProcessingFatalException || _isDisabled)
            {
                return;
            }

            // In non-release builds a NotImplementedException may show a notice instead of going
            // through low-level processing.
            if (ProcessNotImplementedException(exception))
            {
                return;
            }

            exception.LowLevelProcessException(message);
        }

        private static bool ProcessNotImplementedException(Exception exception)
        {
            if (exception is NotImplementedException && !NativeConstants.IsReleaseMode)
            {
                var stackTrace = Environment.StackTrace;
                var exceptionStackTrace = exception.StackTrace;

                // The notice is shown only when neither the current stack nor the exception's own
                // stack matches an exclusion; otherwise the exception is processed normally.
                if (!_config.IsExceptionExcludedFromDumps(exception, stackTrace)
                    && !_config.IsExceptionExcludedFromDumps(exception, exceptionStackTrace))
                {
                    Tracer.TraceError("Current stack:" + stackTrace + Environment.NewLine + "Exception:" + exception);
                    MessageBox.Show("This functionality is not implemented yet.");
                    return true;
                }
            }

            return false;
        }

        private static void ProcessGuardException(object o, GuardFailedEventArgs e)
        {
            Tracer.TraceError("Guard exception: " + e.Message + Environment.StackTrace);
            // A full dump is written for every guard failure; only non-release builds then
            // terminate.
            DumpWriterDll.WriteFullDump();

            if (!NativeConstants.IsReleaseMode)
            {
                Environment.FailFast("Terminate on contract violation", e.OriginalException);
            }

        }

        private static ExceptionDumpedState WasExceptionDumped(Exception exception)
        {
            try
            {
                // Guard exceptions are recorded as dumped at once, so the first-chance handler
                // skips them and the guard event handler writes their dump.
                if (exception is GuardException)
                {
                    // Guard exceptions should be immediate
                    AddExceptionToDumped(exception);
                    return ExceptionDumpedState.DumpedItself;
                }
                
                var result = DumpedExceptions
                    .Where(e => e != null && e.IsAlive)
                    .Select(e => e.Target);

                // Each live entry is compared by reference first with the exception, then with
                // every exception in its InnerException chain. With A wrapping B and B recorded,
                // the result is InnerDumped.
                foreach (var alive in result)
                {
                    if (exception == alive)
                    {
                        return ExceptionDumpedState.DumpedItself;
                    }

                    for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                    {
                        if (inner == alive)
                        {
                            return ExceptionDumpedState.InnerDumped;
                        }
                    }
                }

                return ExceptionDumpedState.NotDumped;
            }
            catch (Exception ex)
            {
                // A failure while checking is processed and treated as not dumped, which allows a
                // dump rather than suppressing one.
                ProcessExceptionInService(ex);
                
                return ExceptionDumpedState.NotDumped;
            }
        }
        

        private static void AddExceptionToDumped(Exception exception)
        {
            try
            {
                // Comparison is by reference, so a distinct exception with the same type and
                // message is still added.
                var alreadyAdded = DumpedExceptions.Where(dumpedException => dumpedException.IsAlive && dumpedException.Target != null)
                                                   .Contains(dumpedException => exception == dumpedException.Target);
                if (alreadyAdded)
                {
                    return;
                }

                DumpedExceptions.Add(new WeakReference(exception));
            }
            catch (Exception ex)
            {
                ProcessExceptionInService(ex);
            }
        }

        /// <summary>
        /// Supplies the signatures the BsodDesider base checks stack traces against; the stack-top
        /// set has no initializer, and one method chain of two entries is defined.
        /// </summary>
        private sealed class BsodOnExceptionDecider : BsodDesider
        {

            protected override string[][] BsodStackTopSignatures { get; set; }

            protected override string[][] BsodMethodChainsSignatures { get; set; } = {
                new[] {
                    // without these methods in stacktrace not only GUI start would fail,
                    // but also almost all of the other actions would fail by different reasons
                    "NorveVia.Kis.UI.Bootstrapping.WpfAppInitializationStage",
                    "MS.Win32.UnsafeNativeMethods.RegisterClassEx"
                }
            };

        }
    }
}
