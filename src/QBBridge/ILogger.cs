/*
 * Defines a flags-style severity enum and a logger contract with one method per severity, each
 * taking a source label, a message and format arguments.
 */
using System;
using System.Diagnostics;

namespace Intuit.IntuitSyncManager.QBBridge
{
    [Flags]
    public enum LogLevel
    {
        Debug = 0x00,
        Info = 0x01,
        Warning = 0x02,
        Error = 0x04,
    }

    public interface ILogger
    {
        void LogDebug(string source, string message, params object[] args);

        void LogInfo(string source, string message, params object[] args);

        void LogWarning(string source, string message, params object[] args);

        void LogError(string source, string message, params object[] args);
    }
}
