/*
 * Sends debug messages at five severity levels to NLog, reaching it only through reflection. A
 * single shared instance is reached through GetInstance. Initialize must succeed before anything
 * is written: until then, or after any failure while loading, the reflected members stay null and
 * every logging call returns silently. Initialize loads NLog.dll from the calling assembly's
 * folder, caches the GetLogger method and one method per level, and stores the default logger.
 * Each logging call then looks up or creates a named logger in a cache and invokes the level's
 * method while holding a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace DalroTo.Common.Logging
{
public class DbgLog : IDisposable
{
	public enum LogLevel : ushort
	{
		/// <summary>
		/// Values 1 to 5 double as indexes into methodInfos, whose slot 0 holds GetLogger, so
		/// renumbering them breaks the lookups in Log and InternalLog.
		/// </summary>
		Trace = 1,
		Info = 2,
		Warning = 3,
		Error = 4,
		Fatal = 5
	}


	protected static string NLogFileName =	"NLog.dll";
	protected static string NLogMgrName =	"NLog.LogManager";
	protected static string NLoggerName =	"NLog.Logger";
		
	protected static string NLogGetLoggerMethod =	"GetLogger";
		
	protected static string NLogTraceMethod =		"Trace";
	protected static string NLogInfoMethod =		"Info";
	protected static string NLogWarningMethod =	"Warn";
	protected static string NLogErrorMethod =		"Error";
	protected static string NLogFatalMethod =		"Fatal";
		
	/// <summary>
	/// Logger name used whenever a caller passes a null or empty name.
	/// </summary>
	protected static string NLogDefLoggerName = "TPLogger";

	protected static DbgLog m_Instance = new DbgLog();

	public static DbgLog GetInstance() { return m_Instance; }
		
	public void Initialize()
	{
		// locks member for thread safety
		lock (this)
		{
			// Resetting first means a repeated call, or a failure at any later step, leaves
			// logging disabled rather than half set up.
			InitMembers();
			// load NLog.dll		
			try
			{
				string strNLogPath = Assembly.GetCallingAssembly().Location;
				// get trailing backslash
				int nLastSeparator = strNLogPath.LastIndexOf (System.IO.Path.DirectorySeparatorChar);
				// An assembly without a file on disk has an empty Location, so LastIndexOf gives
				// -1 and logging stays off.
				if (nLastSeparator <= 0)
				{
					return;
				}

				// append Nlog.dll
				strNLogPath = strNLogPath.Substring(0, nLastSeparator + 1);
				strNLogPath += NLogFileName;

				nlogLib = Assembly.LoadFile(strNLogPath);
				// nlog should be a single module assembly
				Type logMgrType = nlogLib.GetModule(NLogFileName).GetType(NLogMgrName);
				Type loggerType = nlogLib.GetModule(NLogFileName).GetType(NLoggerName);
				
				// fetch method infos for file logging
				methodInfos = new MethodInfo[6];
				// GetLogger takes a string
				Type[] paramTypes = new Type[1];
				// Every method is looked up by its single-string overload, so loggers are always
				// given one preformatted message.
				paramTypes[0] = typeof(string);
					
				methodInfos[0] = logMgrType.GetMethod(NLogGetLoggerMethod, paramTypes);
				methodInfos[1] = loggerType.GetMethod(NLogTraceMethod, paramTypes);
				methodInfos[2] = loggerType.GetMethod(NLogInfoMethod, paramTypes);
				methodInfos[3] = loggerType.GetMethod(NLogWarningMethod, paramTypes);
				methodInfos[4] = loggerType.GetMethod(NLogErrorMethod, paramTypes);
				methodInfos[5] = loggerType.GetMethod(NLogFatalMethod, paramTypes);
					
				object[] args = new object[1];
				args[0] = NLogDefLoggerName;
				// retrieve (and buffer) the default logger
				object logger = methodInfos[0].Invoke(null, args);
				if (logger == null)
				{
					// A null default logger disables logging entirely.
					InitMembers();
					return;
				}
				else
				{
					// create the logger map
					loggerMap = new Dictionary <string,object>(1);
					loggerMap[NLogDefLoggerName] = logger;
				}
			}
			catch (Exception)
			{
				// Any failure while loading, looking up or invoking leaves all members null, so
				// later calls do nothing instead of throwing.
				InitMembers();
			}
		}
	}

	// convenience method for the macros: log information (format + vector of objects)
	public void Log(LogLevel level, string strFileName, int lineNumber, string strMessage, params object [] args)
	{
		// locks member for thread safety
		lock (this)
		{
			// get the logger
			object logger = GetLogger(strFileName);
			if (logger == null)
			{
				return;
			}

			// Rejects values outside 1 to 5, so slot 0 (GetLogger) is never invoked as a level
			// method.
			if (level >= LogLevel.Trace && level <= LogLevel.Fatal)
			{
				try
				{
					string strLog = String.Format("{0}:{1} {2}", strFileName, lineNumber, String.Format(strMessage, args));
					object [] methodArgs = new object[1];
					methodArgs[0] = strLog;
					methodInfos[(int)level].Invoke(logger, methodArgs);
				}
				catch (Exception)
				{
				}
			}
		}
	}
	// short forms: the default logger, or the logger named by the caller's source
	public void Log(LogLevel level, string strMessage)
	{
		// A null name makes GetLogger fall back to the default logger.
		InternalLog(level, null, strMessage);
	}
	public void Log(LogLevel level, string strSource, string strMessage)
	{
		InternalLog(level, strSource, strMessage);
	}
	public void Trace(string strLoggerName, string strMessage, params object[] args)
	{
		InternalLog(LogLevel.Trace, strLoggerName, strMessage, args);
	}
	public void Info(string strLoggerName, string strMessage, params object[] args)
	{
		InternalLog(LogLevel.Info, strLoggerName, strMessage, args);
	}
	public void Warn(string strLoggerName, string strMessage, params object[] args)
	{
		InternalLog(LogLevel.Warning, strLoggerName, strMessage, args);
	}
	public void Error(string strLoggerName, string strMessage, params object[] args)
	{
		InternalLog(LogLevel.Error, strLoggerName, strMessage, args);
	}
	public void Fatal(string strLoggerName, string strMessage, params object[] args)
	{
		InternalLog(LogLevel.Fatal, strLoggerName, strMessage, args);
	}

	protected DbgLog()
	{
		// The instance starts disabled until Initialize succeeds.
		InitMembers();
	}

	protected void InitMembers()
	{
		nlogLib		= null;
		methodInfos	= null;
		loggerMap	= null;
	}

	// array of MethodInfos
	protected MethodInfo[]					methodInfos = null;
		
	/// <summary>
	/// Callers must already hold the lock on this instance, because the cache is read and written
	/// here without one.
	/// </summary>
	protected object GetLogger(string strLoggerName)
	{
		if (loggerMap == null)
		{
			// Null until Initialize has succeeded.
			return null;
		}

		// if no logger name, take default
		if (string.IsNullOrEmpty(strLoggerName))
		{
			strLoggerName = NLogDefLoggerName;
		}
			
		// try to find logger within map	
		object logger = null;
		if (!loggerMap.ContainsKey(strLoggerName))
		{
			// try to insert if not existent
			object [] args = new object[1];
			args[0] = strLoggerName;
			logger = methodInfos[0].Invoke(null, args);
			// The result is cached even when null, so an unresolved name is not requested again
			// and its messages are dropped.
			loggerMap[strLoggerName] = logger;
		}
		else
		{
			logger = loggerMap[strLoggerName];
		}

		return logger;
	}
	// buffered logger instances
	protected Dictionary<string, object> loggerMap;
		
	protected void InternalLog(LogLevel level, string strLoggerName, string strMessage, params object[] args)
	{

		// locks member for thread safety
		lock (this)
		{
			// get logger
			object logger = GetLogger(strLoggerName);
			if (logger == null)
			{
				return;
			}

			if (level >= LogLevel.Trace && level <= LogLevel.Fatal)
			{
				try
				{
					object [] methodArgs = new object[1];
					// The message is always treated as a format string, even when args is empty.
					methodArgs[0] = String.Format(strMessage, args);
					methodInfos[(int)level].Invoke(logger, methodArgs);
				}
				catch (Exception)
				{
				}
			}
		}
	}

	// pointer to Nlog.dll
	protected Assembly					nlogLib = null;
		
	#region IDisposable Members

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
