/*
 * Logging contract with six levels, each taking a message, an optional exception and format
 * arguments; the Android activity registers its implementation with DependencyService at startup.
 */
using System;

namespace iPress.Services
{
    public interface ILogger
    {
        void Debug(string msg, Exception exception = null, params Object[] args);
        void Info(string msg, Exception exception = null, params Object[] args);
        void Warn(string msg, Exception exception = null, params Object[] args);
        void Error(string msg, Exception exception = null, params Object[] args);
        void Fatal(string msg, Exception exception = null, params Object[] args);
        void Trace(string msg, Exception exception = null, params Object[] args);
    }
}
