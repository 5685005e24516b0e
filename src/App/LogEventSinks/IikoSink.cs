/*
 * A Serilog sink that renders each event with the given format provider and passes it to
 * PluginContext.IikoLogger at a matching level.
 */
using System;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.App.LogEventSinks
{
    /// <summary>
    /// Пишет события Serilog в лог iikoFront
    /// </summary>
    public class IikoSink : ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;

        public IikoSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage(_formatProvider);
            switch (logEvent.Level)
            {
                // Error and Fatal both map to Error, which takes the exception as its own
                // argument.
                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                    PluginContext.IikoLogger.Error(message, logEvent.Exception);
                    break;
                case LogEventLevel.Warning:
                    PluginContext.IikoLogger.Warn(WithException(message, logEvent.Exception));
                    break;
                // Verbose, Debug and Information all go to Info. For Warn and Info the exception
                // text is appended to the message instead.
                default:
                    PluginContext.IikoLogger.Info(WithException(message, logEvent.Exception));
                    break;
            }
        }

        /// <summary>
        /// For example, "Save failed" with an exception gives "Save failed", a newline, then the
        /// exception's ToString text; with no exception the message is unchanged.
        /// </summary>
        private static string WithException(string message, Exception exception) =>
            exception == null ? message : message + Environment.NewLine + exception;
    }
}
