/*
 * Sends log messages at six levels to Android's logcat, mapping Fatal to Log.Wtf and Trace to
 * Log.Verbose. A message that is null, empty or only whitespace is dropped. Only the message text
 * reaches the log; the exception and args parameters are not read.
 */
using System;
using Android.Util;
using iPress.Services;

namespace iPress.Droid.Services
{
    internal class LoggerAndroid : ILogger
    {
        /// <summary>
        /// Every entry goes under this one tag, so logcat can be filtered to this app's output.
        /// </summary>
        static readonly string tag = "iPress";

        public void Debug(string msg, Exception exception = null, params Object[] args)
        {
            if (!string.IsNullOrWhiteSpace(msg)) Log.Debug(tag, msg);
        }

        public void Error(string msg, Exception exception = null, params Object[] args)
        {
            if (!string.IsNullOrWhiteSpace(msg)) Log.Error(tag, msg);
        }

        public void Fatal(string msg, Exception exception = null, params Object[] args)
        {
            if (!string.IsNullOrWhiteSpace(msg)) Log.Wtf(tag, msg);
        }

        public void Info(string msg, Exception exception = null, params Object[] args)
        {
            if (!string.IsNullOrWhiteSpace(msg)) Log.Info(tag, msg);
        }

        public void Trace(string msg, Exception exception = null, params Object[] args)
        {
            if (!string.IsNullOrWhiteSpace(msg)) Log.Verbose(tag, msg);
        }

        public void Warn(string msg, Exception exception = null, params Object[] args)
        {
            if (!string.IsNullOrWhiteSpace(msg)) Log.Warn(tag, msg);
        }
    }
}
