// Stand-in for the uLink network middleware (uLink): NetworkLog with a level per flag, and NetworkUtility.
using System;
using System.Collections.Generic;

namespace uLink
{
	/// <summary>
	/// Writes to the process's standard error (not to UnityEngine.Debug, whose log callback feeds
	/// uLinkLogger, which writes here). A flag logs messages at or below its level; a flag
	/// never set logs errors only.
	/// </summary>
	public static class NetworkLog
	{
		private static readonly Dictionary<NetworkLogFlags, NetworkLogLevel> _levels = new Dictionary<NetworkLogFlags, NetworkLogLevel>();
		private static readonly object _lock = new object();

		public static void SetLevel(NetworkLogFlags flags, NetworkLogLevel level)
		{
			lock (_lock)
			{
				_levels[flags] = level;
			}
		}

		public static NetworkLogLevel GetLevel(NetworkLogFlags flags)
		{
			lock (_lock)
			{
				NetworkLogLevel level;
				return _levels.TryGetValue(flags, out level) ? level : NetworkLogLevel.Error;
			}
		}

		public static bool IsLevel(NetworkLogFlags flags, NetworkLogLevel level)
		{
			return level != NetworkLogLevel.Off && GetLevel(flags) >= level;
		}

		public static void Error(NetworkLogFlags flags, params object[] args)
		{
			Write(flags, NetworkLogLevel.Error, args);
		}

		public static void Warning(NetworkLogFlags flags, params object[] args)
		{
			Write(flags, NetworkLogLevel.Warning, args);
		}

		public static void Info(NetworkLogFlags flags, params object[] args)
		{
			Write(flags, NetworkLogLevel.Info, args);
		}

		public static void Debug(NetworkLogFlags flags, params object[] args)
		{
			Write(flags, NetworkLogLevel.Debug, args);
		}

		private static void Write(NetworkLogFlags flags, NetworkLogLevel level, object[] args)
		{
			if (!IsLevel(flags, level))
			{
				return;
			}
			string text = args == null ? string.Empty : string.Concat(args);
			lock (_lock)
			{
				Console.Error.WriteLine("uLink " + level + ": " + text);
			}
		}
	}

	public static class NetworkUtility
	{
		public static string GetErrorString(NetworkConnectionError error)
		{
			switch (error)
			{
				case NetworkConnectionError.NoError:
					return "No error";
				case NetworkConnectionError.ConnectionFailed:
					return "Connection failed";
				case NetworkConnectionError.IncorrectParameters:
					return "Incorrect parameters";
				case NetworkConnectionError.TooManyPendingSentMessages:
					return "Too many pending sent messages";
				case NetworkConnectionError.ConnectionBanned:
					return "Connection banned";
				case NetworkConnectionError.LoginSessionExpired:
					return "Login session expired";
			}
			int userCode = (int)error - (int)NetworkConnectionError.UserDefined1;
			if (userCode >= 0)
			{
				return "User defined error " + (userCode + 1);
			}
			return "Error " + (int)error;
		}
	}
}
