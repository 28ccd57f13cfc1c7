using System;
using log4net;

namespace DICommon
{
    /// <summary>
    /// Writes to the log4net logger of the calling type (configured by DIUtility.InitLog4net).
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Name of the thread context property written in each log line.
        /// </summary>
        internal const string ThreadContextIdProperty = "threadContextId";

        public static void Debug(string message, Type type, Exception exception = null)
        {
            log4net.LogManager.GetLogger(type).Debug(message, exception);
        }

        public static void Info(string message, Type type, Exception exception = null)
        {
            log4net.LogManager.GetLogger(type).Info(message, exception);
        }

        public static void Warn(string message, Type type, Exception exception = null)
        {
            log4net.LogManager.GetLogger(type).Warn(message, exception);
        }

        public static void Error(string message, Type type, Exception exception = null)
        {
            log4net.LogManager.GetLogger(type).Error(message, exception);
        }

        /// <summary>
        /// Tags the lines written by the current thread with this id, so that the lines of parallel
        /// imports can be told apart.
        /// </summary>
        public static void SetThreadContextId(int id)
        {
            ThreadContext.Properties[ThreadContextIdProperty] = id;
        }
    }
}
