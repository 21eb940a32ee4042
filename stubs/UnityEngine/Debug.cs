// Stand-in for UnityEngine.Debug: the log goes to the console (stdout), one prefix per kind.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild => false;

		public static void Log(object message) => Write("[log] ", message);
		public static void LogWarning(object message) => Write("[warning] ", message);
		public static void LogError(object message) => Write("[error] ", message);
		public static void LogException(Exception exception) => Write("[exception] ", exception);

		static void Write(string prefix, object message) => System.Console.Out.WriteLine(prefix + (message ?? "Null"));
	}
}
