using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using DalroTo.Common.Logging;
using System.Runtime.InteropServices;
using System.Threading;


namespace DalroTo.Common.Localization
{

public class LocalizedResources:IDisposable
{

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool Initialize(string strResourceFile)
	{
		if (string.IsNullOrEmpty(strResourceFile))
		{
			return false;
		}

		// Resources are looked up in the assembly that calls Initialize, not in this one.
		Assembly callingAssembly = Assembly.GetCallingAssembly();

		// open the source file and extract linked resources
		ResourceManager rm = new ResourceManager(strResourceFile, callingAssembly);
		if (rm == null)
		{
			return false;
		}

		// locks member for thread safety
		lock (lockObject)
		{
			// Keyed by thread and asking assembly: each thread must call Initialize itself, and a second
			// call replaces its entry.
			resources[Key(callingAssembly)] = rm;
		}
		return true;
	}

#region Ctor/Dtor

	public static void Cleanup()
	{
		// locks member for thread safety
		lock (lockObject)
		{
			ResourceManager rm = null;
			if (!resources.TryGetValue(Key(Assembly.GetCallingAssembly()), out rm))
			{
				return;
			}
			// Only the current thread's manager is released; other threads keep theirs.
			rm.ReleaseAllResources();
			resources.Remove(Key(Assembly.GetCallingAssembly()));
		}
	}

#endregion

	// no instantiation
	protected LocalizedResources()
	{
	}

	protected static Dictionary <string,ResourceManager> resources = new Dictionary <string,ResourceManager>();

	// One manager per thread and per assembly that asks: the console runs every snap-in on its one
	// thread, where MMC gives each snap-in an application domain (and these statics) of its own.
	protected static string Key(Assembly snapIn)
	{
		return Thread.CurrentThread.ManagedThreadId + "/" + snapIn.FullName;
	}
		
	// selection resource stream for actual thread
	protected static ResourceManager GetResourceManager(Assembly snapIn)
	{
		// locks member for thread safety
		lock (lockObject)
		{
			ResourceManager rm = null;
			if (!resources.TryGetValue(Key(snapIn), out rm))
			{
				return null;
			}
			return rm;
		}
	}
	public static string GetString(string strIdentifier)
	{
		if (strIdentifier == null)
		{
			return string.Empty;
		}

		ResourceManager rm = GetResourceManager(Assembly.GetCallingAssembly());
		if (rm == null)
		{
			return string.Empty;
		}
		// return localized string, rewrite occurring escapes
		try
		{
			// A missing key yields null, so Replace throws and the catch returns empty. Literal \n
			// becomes a line break, e.g. "A\nB" gives two lines.
			return rm.GetString(strIdentifier).Replace("\\n",Environment.NewLine);
		}
		catch (Exception e)
		{
			// The file name argument selects the logger, so this goes to the logger named
			// LocalizedResources.cpp.
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "LocalizedResources.cpp", 81, "Loading string resource '{0}' failed with error '{1}'.", strIdentifier, e.Message);
		}
		return string.Empty;
	}
	public static object GetObject(string strIdentifier)
	{
		if (strIdentifier == null)
		{
			return null;
		}

		ResourceManager rm = GetResourceManager(Assembly.GetCallingAssembly());
		if (rm == null)
		{
			return null;
		}

		try
		{
			return rm.GetObject(strIdentifier);
		}
		catch (Exception e)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "LocalizedResources.cpp", 106, "Loading resource '{0}' failed with error '{1}'.", strIdentifier, e.Message);
		}
		return null;
	}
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
	/// <summary>
	/// One boxed byte created once, so every lock uses the same object.
	/// </summary>
	protected static System.ValueType lockObject = new byte();
}
}
