/*
 * Process-wide debug logger that loads NLog.dll from the executing assembly's folder at run time
 * and calls it only through reflection. The singleton starts with every reference null, and Log
 * writes nothing until Initialize has obtained a logger named "TpNativeLogger" and cached its
 * single-string Trace, Info, Warn, Error and Fatal methods. If initialization fails at any step,
 * the references are cleared again and logging stays silent. Initialize and Log both lock on the
 * instance, so setup and log calls from different threads do not overlap. Log formats the message,
 * prefixes "file:line", and picks the cached method by level.
 */
using System;
using System.Reflection;
using System.Threading;

namespace DalroTo.Common
{
    public enum LogLevel
    {
        VERBOSE = 0,
        INFO = 1,
        WARNING = 2,
        _ERROR = 3,
        FATAL = 4,
        /// <summary>
        /// The eLevel_ names share values with the main names, so the switch in Log handles them
        /// through the VERBOSE, INFO and FATAL cases.
        /// </summary>
        eLevel_Trace = VERBOSE,
        eLevel_Info = INFO,
        eLevel_Fatal = FATAL
    }

    // Implementation of a debug logger
    public class CDbgLog : IDisposable
    {
        // Member variables
        private Assembly m_NLog;
        /// <summary>
        /// Holds the object returned by NLog.LogManager.GetLogger; Log uses its null state as the
        /// single test for whether logging is active.
        /// </summary>
        private Object m_Logger;
        /// <summary>
        /// Cached reflection handles for the logger's single-string overloads; Log invokes them
        /// against m_Logger.
        /// </summary>
        private MethodInfo m_LogTrace;
        private MethodInfo m_LogInfo;
        private MethodInfo m_LogWarn;
        private MethodInfo m_LogError;
        private MethodInfo m_LogFatal;

        // Operator static
        private static CDbgLog m_Instance = new CDbgLog();

        // Returns an instance (singleton)
        public static CDbgLog GetInstance()
        {
            return m_Instance;
        }

        // Member functions

        // Public
        public void Initialize()
        {
            // Locks on the singleton itself, so any other code locking on this instance contends
            // with logging.
            Monitor.Enter(this);
            try
            {
                // Clearing first means a repeated call starts from nothing, and a failure partway
                // never leaves references from an earlier load.
                InitMembers();
                try
                {
                    String sLocation = Assembly.GetExecutingAssembly().Location;
                    // If no separator is found, or it is the first character, iIndex is not
                    // positive, nothing is loaded and the fields stay null.
                    int iIndex = sLocation.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                    if (iIndex > 0)
                    {
                        // Keeps the trailing separator and swaps the file name, e.g.
                        // "C:\app\X.dll" becomes "C:\app\NLog.dll".
                        sLocation = String.Concat(sLocation.Substring(0, iIndex + 1), "NLog.dll");
                        m_NLog = Assembly.LoadFile(sLocation);
                        Module pModule = m_NLog.GetModule("NLog.dll");
                        Type logManagerType = pModule.GetType("NLog.LogManager");
                        Type loggerType = pModule.GetType("NLog.Logger");
                        Type[] argsTypes = { typeof(String) };
                        MethodInfo pMethod = logManagerType.GetMethod("GetLogger", argsTypes);
                        Object[] args = { "TpNativeLogger" };
                        // GetLogger is static, so Invoke gets a null target.
                        m_Logger = pMethod.Invoke(null, args);
                        if (m_Logger == null)
                        {
                            // Clears the assembly reference too, so a null logger leaves the same
                            // state as never initializing; the finally block still releases the
                            // lock.
                            InitMembers();
                            return;
                        }
                        m_LogTrace = loggerType.GetMethod("Trace", argsTypes);
                        m_LogInfo = loggerType.GetMethod("Info", argsTypes);
                        m_LogWarn = loggerType.GetMethod("Warn", argsTypes);
                        m_LogError = loggerType.GetMethod("Error", argsTypes);
                        m_LogFatal = loggerType.GetMethod("Fatal", argsTypes);
                    }
                }
                catch (Exception)
                {
                    // A missing file, missing type or missing method all land here, and every
                    // reference is reset so Log stays silent.
                    InitMembers();
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        // Public
        public void Log(String fileName, int lineNumber,
            LogLevel level, String message, params Object[] args)
        {
            Monitor.Enter(this);
            try
            {
                try
                {
                    if (m_Logger != null)
                    {
                        String tmp = String.Format(message, args);
                        tmp = String.Format("{0}:{1} {2}", fileName, lineNumber, tmp);
                        switch (level)
                        {
                        case LogLevel.VERBOSE:
                            {
                                // Each cached overload takes exactly one string, so the argument
                                // array has one element.
                                Object[] logArgs = { tmp };
                                m_LogTrace.Invoke(m_Logger, logArgs);
                            } break;
                        case LogLevel.INFO:
                            {
                                Object[] logArgs = { tmp };
                                m_LogInfo.Invoke(m_Logger, logArgs);
                            } break;
                        case LogLevel.WARNING:
                            {
                                Object[] logArgs = { tmp };
                                m_LogWarn.Invoke(m_Logger, logArgs);
                            } break;
                        case LogLevel._ERROR:
                            {
                                Object[] logArgs = { tmp };
                                m_LogError.Invoke(m_Logger, logArgs);
                            } break;
                        case LogLevel.FATAL:
                            {
                                Object[] logArgs = { tmp };
                                m_LogFatal.Invoke(m_Logger, logArgs);
                            } break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        // Private
        private CDbgLog()
        {
            // Leaves every reference null until Initialize succeeds.
            InitMembers();
        }

        // Private
        private void InitMembers()
        {
            m_NLog = null;
            m_Logger = null;
            m_LogTrace = null;
            m_LogInfo = null;
            m_LogWarn = null;
            m_LogError = null;
            m_LogFatal = null;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        // Public
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
