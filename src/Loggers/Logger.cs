using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ScanUtilityLauncher.Loggers
{
    /// <summary>
    /// This class is for logging.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// This function is Write Critical error message.
        /// </summary>
        /// <param name="args">Unhandled exception event arguments</param>
        public static void WriteCritical(System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            // A null argument or null exception writes a null message under the "Critical"
            // category rather than throwing, so this is usable from the dispatcher's unhandled
            // exception handler.
            Trace.Write(args?.Exception?.ToString(), "Critical");
        }

        /// <summary>
        /// Tracing error message.
        /// </summary>
        /// <param name="exception">Exception object</param>
        /// <param name="path">Caller's class file path. But you need not set value. It's automatic.</param>
        /// <param name="line">Caller's line number. But you need not set value. It's automatic.</param>
        /// <param name="member">Caller's method name. But you need not set value. It's automatic.</param>
        public static void WriteError(Exception exception,
            [CallerFilePath]string path = null, [CallerLineNumber]int line = -1, [CallerMemberName]string member = null)
        {
            // The caller attributes fill path, line and member at compile time; passing them
            // explicitly would overwrite the real call site.
            Trace.TraceError(createMessage(createExceptionMessage(exception), path, line, member));
        }

        /// <summary>
        /// Tracing warning message.
        /// </summary>
        /// <param name="message">Information text</param>
        /// <param name="path">Caller's class file path. But you need not set value. It's automatic.</param>
        /// <param name="line">Caller's line number. But you need not set value. It's automatic.</param>
        /// <param name="member">Caller's method name. But you need not set value. It's automatic.</param>
        public static void WriteWarning(string message,
            [CallerFilePath]string path = null, [CallerLineNumber]int line = -1, [CallerMemberName]string member = null)
        {
            Trace.TraceWarning(createMessage(message, path, line, member));
        }

        /// <summary>
        /// Tracing information message.
        /// </summary>
        /// <param name="message">Information text</param>
        /// <param name="path">Caller's class file path. But you need not set value. It's automatic.</param>
        /// <param name="line">Caller's line number. But you need not set value. It's automatic.</param>
        /// <param name="member">Caller's method name. But you need not set value. It's automatic.</param>
        public static void WriteInformation(string message,
            [CallerFilePath]string path = null, [CallerLineNumber]int line = -1, [CallerMemberName]string member = null)
        {
            Trace.TraceInformation(createMessage(message, path, line, member));
        }

        /// <summary>
        /// Create information exception message text.
        /// </summary>
        /// <param name="exception">Exception object</param>
        /// <returns>Created information exception message text.</returns>
        private static string createExceptionMessage(Exception exception)
        {
            var builder = new StringBuilder();
            try
            {
                // Appending the exception calls its ToString, which can itself throw; any failure
                // leaves the text built so far instead of letting logging raise a second error.
                builder.Append(exception);
            }
            catch
            { }

            return builder.ToString();
        }

        /// <summary>
        /// Create information warning message text.
        /// </summary>
        /// <param name="message">Message text</param>
        /// <param name="path">Caller's class file path. But you need not set value. It's automatic.</param>
        /// <param name="line">Caller's line number. But you need not set value. It's automatic.</param>
        /// <param name="member">Caller's method name. But you need not set value. It's automatic.</param>
        /// <returns>Created information message text.</returns>
        private static string createMessage(string message, string path, int line, string member)
        {
            var builder = new StringBuilder();
            try
            {
                // Reduces a full source path to the bare file name before its first dot, for
                // example "C:\src\Views\MainWindow.xaml.cs" gives "MainWindow". A null path gives
                // an empty name.
                var name = path?.Split('\\')?.LastOrDefault()?.Split('.')?.FirstOrDefault();
                // Invariant culture keeps the line number formatting the same whatever UI language
                // is active, e.g. "[MainWindow.WndProc, 408] ".
                builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "[{0}.{1}, {2}] ", name, member, line);
                builder.Append(message);
            }
            catch
            { }

            // If formatting fails, whatever was appended so far is returned, possibly an empty
            // string, so tracing never throws from here.
            return builder.ToString();
        }
    }
}
