/*
 * Records each message Unity reports through Application.logMessageReceived, while subscribed,
 * into a bounded in-memory list and raises onLogAdded for each one. Subscription starts in Awake
 * and ends in OnDestroy, so subclasses that override these must call the base methods. Entries can
 * be read through logs, cleared, or joined into one text block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace GameCore
{
    public class LogManager : Singleton<LogManager>
    {
        public class LogEntry
        {
            public string message;
            public string stackTrace;
            public LogType type;
            public DateTime timestamp;

            public LogEntry(string message, string stackTrace, LogType type)
            {
                this.message = message;
                this.stackTrace = stackTrace;
                this.type = type;
                timestamp = DateTime.Now;
            }

            public override string ToString()
            {
                // A non-empty trace goes on its own lines after the message; the timestamp is
                // local time with milliseconds.
                return $"[{timestamp:yyyy-MM-dd HH:mm:ss.fff}] [{type}] {message}{(!string.IsNullOrEmpty(stackTrace) ? "\n" + stackTrace : "")}";
            }
        }

        /// <summary>
        /// Once the count goes above this cap, the oldest entry is dropped. With 200, adding the
        /// 201st entry removes the first.
        /// </summary>
        public int maxLogCount = 200;
        private List<LogEntry> _logs = new List<LogEntry>();
        public IReadOnlyList<LogEntry> logs => _logs;

        public readonly AgsAction<LogEntry> onLogAdded = new();

        protected virtual void Awake()
        {
            Application.logMessageReceived += OnUnityLogReceived;
        }

        protected virtual void OnDestroy()
        {
            Application.logMessageReceived -= OnUnityLogReceived;
        }

        /// <summary>
        /// Non-exception messages get a trace built from the current call stack with file
        /// information, skipping this handler and the frame that called it; exceptions keep the
        /// trace Unity supplies.
        /// </summary>
        private void OnUnityLogReceived(string condition, string stackTrace, LogType type)
        {
            // 获取堆栈
            if (type != LogType.Exception)
                stackTrace = StackTraceToString(new StackTrace(2, true));
            AddLogEntry(new LogEntry(condition, stackTrace, type));
        }

        private static string StackTraceToString(StackTrace trace)
        {
            var sb = new StringBuilder();
            var frames = trace.GetFrames();
            // With no frames the trace is an empty string.
            if (frames == null)
                return "";
            foreach (var frame in frames)
            {
                var method = frame.GetMethod();
                // Frames with no resolvable method are left out of the text.
                if (method != null)
                {
                    var className = method.DeclaringType?.ToString() ?? "";
                    sb.Append(className).Append(":");
                    sb.Append(method.Name).Append("()");
                    int line = frame.GetFileLineNumber();
                    var filename = frame.GetFileName();
                    const string assetPath = "F:\\Works\\UnityProjects\\Sealchain\\Assets\\Lib\\GameCore\\";
                    // File paths under this fixed prefix are cut down to the part after it; other
                    // paths and null names are appended as they are.
                    if (filename?.StartsWith(assetPath) == true)
                        filename = filename[assetPath.Length..];
                    sb.Append(" (at ").Append(filename).Append(":").Append(line).Append(")");
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        private void AddLogEntry(LogEntry entry)
        {
            _logs.Add(entry);
            if (_logs.Count > maxLogCount)
            {
                _logs.RemoveAt(0);
            }

            // Listeners run after the trim, in the same call as the log that caused it.
            onLogAdded?.Invoke(entry);
        }

        public void ClearLogs()
        {
            // Clearing raises no event.
            _logs.Clear();
        }
        
        /// <summary>
        /// Entries come out oldest first, each formatted by LogEntry.ToString and ended with a
        /// newline.
        /// </summary>
        public string GetAllLogsAsString()
        {
            var sb = new StringBuilder();
            foreach (var log in _logs)
            {
                sb.AppendLine(log.ToString());
            }

            return sb.ToString();
        }
    }
}
