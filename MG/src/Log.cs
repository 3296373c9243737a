/*
 * Static logging wrapper over Unity's Debug. It filters messages by level and type, prefixes each
 * one with the calling class name in bold, and writes parameters as JSON text. Each Info, Warning
 * and Error overload checks IsInvalidLogLevel first, and Error also pauses the editor through
 * Debug.Break. Formatted output is cut to Length characters.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class Log
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        /// <summary>
        /// Each value is a single bit: Error 2, Warning 4, Info 8, All 14.
        /// </summary>
        Error = 1 << 1,
        Warning = 1 << 2,
        Info = 1 << 3,
        All = Error | Warning | Info
    }

    [Flags]
    public enum LogType
    {
        TechDesign = 1 << 1,
        Developer = 1 << 2,
        All = TechDesign | Developer
    }

    /// <summary>
    /// Level always reads None and ignores assignment; Type always reads All.
    /// </summary>
    public static LogLevel Level { get => LogLevel.None; set { } }
    public static LogType Type { get => LogType.All; set { } }

    private static int Length => 1000;

    #region UTILITY

    private static bool IsInvalidLogLevel(LogLevel level, LogType type)
    {
        // A message passes only when Level is numerically at least the message level and its type
        // bits are all within Type. With Level None (0), an Info message (8) gives 0 < 8, so it is
        // dropped; with Level Warning (4), an Error message (2) passes.
        return (int) Level < (int) level || type != LogType.All && (Type | type) != Type;
    }

    #endregion

    #region LOGGING METHODS

    public static void Info(LogType type, string format, Object context = null)
    {
        if (IsInvalidLogLevel(LogLevel.Info, type))
        {
            return;
        }

        Debug.Log($"{AddCallerName()}{format}", context);
    }

    public static void Info(LogType type, string format, Object context, params object[] parameters)
    {
        if (IsInvalidLogLevel(LogLevel.Info, type))
        {
            return;
        }

        Debug.Log($"{AddCallerName()}{GetFormattedString(format, parameters)}", context);
    }

    /// <summary>
    /// use only for Debugging (does not strip at build time)
    /// </summary>
    public static void Warning(LogType type, string format, Object context = null)
    {
        if (IsInvalidLogLevel(LogLevel.Warning, type))
        {
            return;
        }

        Debug.LogWarning($"{AddCallerName()}{format}", context);
    }

    /// <summary>
    /// use only for Debugging (does not strip at build time)
    /// </summary>
    public static void Warning(LogType type, string format, Object context, params object[] parameters)
    {
        if (IsInvalidLogLevel(LogLevel.Warning, type))
        {
            return;
        }

        Debug.LogWarning($"{AddCallerName()}{GetFormattedString(format, parameters)}", context);
    }

    /// <summary>
    /// use only for Debugging (does not strip at build time)
    /// </summary>
    public static void Error(LogType type, string format, Object context = null)
    {
        if (IsInvalidLogLevel(LogLevel.Error, type))
        {
            return;
        }
            
        Debug.LogError($"{AddCallerName()}{format}", context);
        // Pauses the editor after logging.
        Debug.Break();
    }

    /// <summary>
    /// use only for Debugging (does not strip at build time)
    /// </summary>
    public static void Error(LogType type, string format, Object context, params object[] parameters)
    {
        if (IsInvalidLogLevel(LogLevel.Error, type))
        {
            return;
        }
        
        Debug.LogError($"{AddCallerName()}{GetFormattedString(format, parameters)}", context);
        Debug.Break();
    }

    /// <summary>
    /// use only for Debugging
    /// </summary>
    public static string Format(string format, params object[] parameters)
    {
        return GetFormattedString(format, parameters);
    }

    #endregion

    #region UTILITES

    private static string AddCallerName()
    {
        var stackTrace = new StackTrace();
        // Frame 0 is this method and frame 1 is the Log method, so frame 2 is the code that called
        // Log; if any link is missing, the brackets are empty.
        return "<b>" + $"[{stackTrace.GetFrame(2)?.GetMethod()?.DeclaringType?.Name}]" + "</b>" + " ";
    }

    private static string GetFormattedString(string format, params object[] parameters)
    {
        // A null array becomes one null element, which is formatted as the text "null".
        if (parameters == null)
        {
            parameters = new object[1];
        }

        if (parameters.Length == 0)
        {
            return format;
        }

        for (int i = 0; i < parameters.Length; i++)
        {
            // Overwrites the elements of the passed array with their JSON text, so strings arrive
            // quoted.
            parameters[i] = SerializeParameter(parameters[i]);
        }

        var result = string.Format(format, parameters);

        // A 1500-character result is cut to its first 1000 characters.
        if (result.Length >= Length)
        {
            return result.Substring(0, Length);
        }

        return result;
    }

    private static string GetFormattedString(params object[] parameters)
    {
        if (parameters == null)
        {
            parameters = new object[1];
        }

        var sb = new StringBuilder();
        // Each parameter is appended as a space, its JSON and a semicolon: the values 1 and null
        // give " 1; null;".
        foreach (var param in parameters)
        {
            sb.Append(" ");
            sb.Append(SerializeParameter(param));
            sb.Append(";");
        }

        if (sb.Length >= Length)
        {
            return sb.ToString(0, Length);
        }

        return sb.ToString();
    }

    private static object SerializeParameter(object toJson)
    {
        return toJson != null ? JsonConvert.SerializeObject(toJson) : "null";
    }

    #endregion
}
