/*
 * Binds one logger name to the shared DbgLog instance and forwards each level call with that name,
 * so messages go to the NLog logger of that name; a null or empty name falls back to the default
 * logger.
 */
namespace DalroTo.Common.Logging
{
    using System;

    public class Logger
    {
        protected String loggerName;
        protected DbgLog logInstance;
        /// <summary>
        /// Takes the singleton at construction, but nothing is logged until DbgLog.Initialize has
        /// succeeded.
        /// </summary>
        public Logger(String loggerName)
        {
            this.loggerName = loggerName;
            logInstance = DbgLog.GetInstance();
        }
        public void Trace(String message, params Object[] args)
        {
            logInstance.Trace(loggerName, message, args);
        }
        public void Info(String message, params Object[] args)
        {
            logInstance.Info(loggerName, message, args);
        }
        public void Warn(String message, params Object[] args)
        {
            logInstance.Warn(loggerName, message, args);
        }
        public void Error(String message, params Object[] args)
        {
            logInstance.Error(loggerName, message, args);
        }
        public void Fatal(String message, params Object[] args)
        {
            logInstance.Fatal(loggerName, message, args);
        }
    }
}
