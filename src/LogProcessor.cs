/*
 * Static logger that prefixes each line with the current time, the sender name and the method that
 * called Log. The four overloads write only when debugging is set or the caller passes
 * overrideDebug; they differ only in adding a level tag or an indent.
 */
using System;
using UnityEngine;

/// <summary>
/// Writes timestamped log lines that include the sender and the calling method.
/// </summary>
public static class LogProcessor
{
    private static bool debugging;

    public enum Level
    {
        Debug,
        Info
    }

    /// <summary>
    /// Turns off Unity's stack trace for Log-type messages so each entry stays one line; call it
    /// once at startup.
    /// </summary>
    public static void Initialize() => Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);

    public static void Log(string sender, bool overrideDebug = false)
    {
        if (debugging || overrideDebug)
        {
            // Frame 1 is whichever method called Log directly, so a helper wrapping Log would be
            // named instead of its caller; the trace is built only when a line is written.
            var callingMethod = new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().ToString();
            Debug.Log($"{DateTime.Now} :: {sender} => {callingMethod}");
        }
    }

    public static void Log(string sender, string message, bool overrideDebug = false)
    {
        if (debugging || overrideDebug)
        {
            var callingMethod = new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().ToString();
            Debug.Log($"{DateTime.Now} :: {sender} => {callingMethod} : '{message}'");
        }
    }

    public static void Log(Level level, string sender, string message, bool overrideDebug = false)
    {
        if (debugging || overrideDebug)
        {
            var callingMethod = new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().ToString();
            Debug.Log($"{DateTime.Now} :: {level} :: {sender} => {callingMethod} : '{message}'");
        }
    }

    public static void Log(int indent, string sender, string message, bool overrideDebug = false)
    {
        if (debugging || overrideDebug)
        {
            var callingMethod = new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().ToString();
            // Indent is four spaces per level, so an indent of 2 prefixes eight spaces.
            Debug.Log($"{new string(' ', indent * 4)}{DateTime.Now} :: {sender} => {callingMethod} : '{message}'");
        }
    }
}
