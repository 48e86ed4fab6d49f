/*
 * Loads NLog at run time through reflection, so the code needs no compile-time reference to it,
 * and routes formatted messages to NLog's named loggers. The one shared instance must have
 * Initialize called first. Initialize finds NLog.dll beside the calling assembly, resolves
 * GetLogger and five level methods into methodInfos, and seeds loggerMap with the default logger.
 * Log and InternalLog then fetch or create a logger by name through GetLogger and invoke the
 * method that matches the level. A failure during setup leaves all three fields null, which turns
 * every later logging call into a silent no-op.
 */
namespace DalroTo.Common.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class DbgLog : IDisposable
    {
        /// <summary>
        /// Values 1 to 5 double as indexes into methodInfos, where slot 0 holds GetLogger, so Trace
        /// maps to slot 1 and Fatal to slot 5.
        /// </summary>
        public enum LogLevel : ushort
        {
            Trace = 1,
            Info,
            Warning,
            Error,
            Fatal
        }

        /// <summary>
        /// These names are looked up by reflection in NLog.dll, so they must match the library's
        /// type and method names exactly.
        /// </summary>
        protected static string NLogFileName = "NLog.dll";
        protected static string NLogMgrName = "NLog.LogManager";
        protected static string NLoggerName = "NLog.Logger";

        protected static string NLogGetLoggerMethod = "GetLogger";

        protected static string NLogTraceMethod = "Trace";
        protected static string NLogInfoMethod = "Info";
        protected static string NLogWarningMethod = "Warn";
        protected static string NLogErrorMethod = "Error";
        protected static string NLogFatalMethod = "Fatal";

        /// <summary>
        /// Logger used when a caller passes a null or empty name.
        /// </summary>
        protected static string NLogDefLoggerName = "TPLogger";

        protected Assembly nlogLib;
        protected System.Reflection.MethodInfo[] methodInfos;
        /// <summary>
        /// Cache of loggers by name; null means Initialize has not run or has failed, and GetLogger
        /// then returns null.
        /// </summary>
        protected Dictionary<string, Object> loggerMap;

        #region Singleton

        /// <summary>
        /// Created eagerly when the type is first used; GetInstance hands out this one object.
        /// </summary>
        protected static DbgLog m_Instance = new DbgLog();

        public static DbgLog GetInstance()
        {
            return m_Instance;
        }
        #endregion

        /// <summary>
        /// Resets all state first, so a second call reloads everything from scratch; the lock keeps
        /// logging calls from seeing a half-built state.
        /// </summary>
        public void Initialize()
        {
            lock (this)
            {
                nlogLib = null;
                methodInfos = null;
                loggerMap = null;

                try
                {
                    // The directory is taken up to the last backslash, so C:\App\Tool.dll becomes
                    // C:\App\NLog.dll; a path with no backslash, or with one only at index 0,
                    // leaves logging disabled.
                    string csLoggerPath = Assembly.GetCallingAssembly().Location;
                    int nIndex = csLoggerPath.LastIndexOf('\\');
                    if (nIndex <= 0)
                    {
                        return;
                    }
                    csLoggerPath = csLoggerPath.Substring(0, nIndex + 1) + NLogFileName;

                    nlogLib = Assembly.LoadFile(csLoggerPath);

                    Module nlogDLLModule = nlogLib.GetModule(NLogFileName);
                    Type logManagerType = nlogDLLModule.GetType(NLogMgrName);
                    Type loggerType = nlogDLLModule.GetType(NLoggerName);

                    // Six slots: 0 for LogManager.GetLogger(string), and 1 to 5 for the level
                    // methods, each taking a single string.
                    methodInfos = new System.Reflection.MethodInfo[6];

                    Type[] typeArr = new Type[] { typeof(String) };

                    methodInfos[0] = logManagerType.GetMethod(NLogGetLoggerMethod, typeArr);
                    methodInfos[1] = loggerType.GetMethod(NLogTraceMethod, typeArr);
                    methodInfos[2] = loggerType.GetMethod(NLogInfoMethod, typeArr);
                    methodInfos[3] = loggerType.GetMethod(NLogWarningMethod, typeArr);
                    methodInfos[4] = loggerType.GetMethod(NLogErrorMethod, typeArr);
                    methodInfos[5] = loggerType.GetMethod(NLogFatalMethod, typeArr);

                    Object retObj = methodInfos[0].Invoke(null, new Object[] { NLogDefLoggerName });

                    // A null default logger is treated as a failed setup and clears every field.
                    if (retObj == null)
                    {
                        InitMembers();
                        return;
                    }

                    loggerMap = new Dictionary<string, Object>(1);

                    loggerMap[NLogDefLoggerName] = retObj;
                }
                catch (System.Exception)
                {
                    InitMembers();
                }
            }
        }

        /// <summary>
        /// Uses the file name as the logger name and prefixes the message with it and the line
        /// number; for example, Log(Info, "a.cs", 12, "x={0}", 5) sends "a.cs:12 x=5" to the logger
        /// "a.cs".
        /// </summary>
        public void Log(LogLevel level, String strFileName, int lineNumber, String strMessage, params Object[] args)
        {
            Object logger;

            lock (this)
            {
                logger = GetLogger(strFileName);

                if (logger == null)
                {
                    return;
                }

                // Drops levels outside Trace..Fatal, which would otherwise index past methodInfos
                // or reach GetLogger at slot 0.
                if (((ushort)level < (ushort)LogLevel.Trace) || ((ushort)level > (ushort)LogLevel.Fatal))
                {
                    return;
                }
                // A bad format string or a throwing NLog call is swallowed, so a logging call
                // never raises an exception to its caller.
                try
                {
                    string message = string.Format("{0}:{1} {2}", strFileName, lineNumber, String.Format(strMessage, args));

                    methodInfos[(ushort)level].Invoke(logger, new Object[] { message });
                }
                catch (System.Exception)
                {
                }
            }

        }


        public void Trace(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Trace, strLoggerName, strMessage, args);
        }

        public void Info(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Info, strLoggerName, strMessage, args);
        }
        public void Warn(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Warning, strLoggerName, strMessage, args);
        }
        public void Error(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Error, strLoggerName, strMessage, args);
        }
        public void Fatal(String strLoggerName, String strMessage, params Object[] args)
        {
            InternalLog(LogLevel.Fatal, strLoggerName, strMessage, args);
        }


        protected DbgLog()
        {
            nlogLib = null;
            methodInfos = null;
            loggerMap = null;
        }

        protected void InitMembers()
        {
            nlogLib = null;
            methodInfos = null;
            loggerMap = null;
        }

        /// <summary>
        /// Callers hold the lock because this method changes loggerMap. A name not yet cached is
        /// created through GetLogger and stored whatever the call returns, so a null result is kept
        /// and that name stays silent.
        /// </summary>
        protected Object GetLogger(String strLoggerName)
        {
            if (loggerMap == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(strLoggerName))
            {
                strLoggerName = NLogDefLoggerName;
            }

            Object ret;
            if (!loggerMap.ContainsKey(strLoggerName))
            {
                ret = methodInfos[0].Invoke(null, new Object[] { strLoggerName });
                loggerMap[strLoggerName] = ret;
            }
            else
            {
                ret = loggerMap[strLoggerName];
            }

            return ret;
        }
        /// <summary>
        /// Follows the same path as Log but sends the formatted message without a file and line
        /// prefix.
        /// </summary>
        protected void InternalLog(LogLevel level, String strLoggerName, String strMessage, params Object[] args)
        {
            Object logger;

            lock (this)
            {
                logger = GetLogger(strLoggerName);

                if (logger == null)
                {
                    return;
                }

                if (((ushort)level < (ushort)LogLevel.Trace) || ((ushort)level > (ushort)LogLevel.Fatal))
                {
                    return;
                }

                try
                {
                    methodInfos[(ushort)level].Invoke(logger, new Object[] { String.Format(strMessage, args) });
                }
                catch (System.Exception)
                {
                }
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Holds nothing to release; it is virtual so subclasses can add their own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
