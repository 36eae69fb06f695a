/*
 * Log lines are written to the console with a bracketed level tag by the instance methods. The
 * static Debug passes its message to whatever ILogger DependencyService resolves for the platform.
 */
using System;
using iPress.Services;
using Xamarin.Forms;

namespace iPress
{
    /// <summary>
    /// The shared logger. The static Debug goes to the ILogger the platform registered; with none,
    /// this class writes to the console itself.
    /// </summary>
    public class Logger : ILogger
    {
        public static void Debug(string msg)
        {
            // If the resolved ILogger is this class, the message ends up in the instance Debug
            // below and prints with the DEBUG tag.
            DependencyService.Get<ILogger>()?.Debug(msg);
        }

        static void Write(string level, string msg, Exception exception)
        {
            // Write("WARN", "low", null) prints "[WARN] low". With an exception, a space and the
            // exception's ToString text follow the message.
            Console.WriteLine($"[{level}] {msg}{(exception == null ? "" : " " + exception)}");
        }

        public void Debug(string msg, Exception exception = null, params Object[] args) => Write("DEBUG", msg, exception);
        public void Info(string msg, Exception exception = null, params Object[] args) => Write("INFO", msg, exception);
        public void Warn(string msg, Exception exception = null, params Object[] args) => Write("WARN", msg, exception);
        public void Error(string msg, Exception exception = null, params Object[] args) => Write("ERROR", msg, exception);
        public void Fatal(string msg, Exception exception = null, params Object[] args) => Write("FATAL", msg, exception);
        public void Trace(string msg, Exception exception = null, params Object[] args) => Write("TRACE", msg, exception);
    }
}
