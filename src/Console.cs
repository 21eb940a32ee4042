using UnityEngine;
using System;

/// <summary>
/// Static class for logging calls to the Unity console
/// </summary>
public static class Console
{


    /// <summary>
    /// Log a 'general' message
    /// </summary>
    /// <param name="message">Message to log</param>
    public static void Log(object message)
    {
       // Only development builds write to the Unity console; release builds drop every message, so
       // nothing logged here can be relied on in a shipped game.
       if (Debug.isDebugBuild)
       {
            Debug.Log(message);
        }
    }

    /// <summary>
    /// Log a 'warning' message 
    /// </summary>
    /// <param name="message">Message to log</param>
    public static void LogWarning(object message)
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogWarning(message);
        }
    }

    /// <summary>
    /// Log an 'error' message
    /// </summary>
    /// <param name="message">Message to log</param>
    public static void LogError(object message)
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogError(message); 
        }
    }

    /// <summary>
    /// Log an exception
    /// </summary>
    /// <param name="exception">Exception to log</param>
    public static void LogException(Exception exception)
    {
        // Same debug-only rule as the other calls: in a release build the exception is neither
        // logged nor rethrown, so callers must handle it themselves.
        if (Debug.isDebugBuild)
        {
            Debug.LogException(exception);
        }
    }
    
    /// <summary>
    /// Assert call (does nothing)
    /// </summary>
    /// <param name="condition">Condition to check</param>
    public static void Assert(bool condition)
    {
        // The condition is never evaluated against anything, so a false value passes silently in
        // every build.
        if (Debug.isDebugBuild)
        {
            
        }
    }

    /// <summary>
    /// Assert call (does nothing)
    /// </summary>
    /// <param name="condition">Condition to check</param>
    /// <param name="msg">Custom message</param>
    public static void Assert(bool condition, string msg)
    {
        if (Debug.isDebugBuild)
        {
            
        }
    }    
}
