/*
 * Level-filtered logging over a replaceable sink. Each log method checks EnableLogLevel or a force
 * flag, then calls the write delegate with a level and the message. The static constructor sets
 * the level to Warning and installs a sink that sends to Unity's Debug log. Errors go through
 * LogException as ErrorLogAsException instances, and long messages are split before they reach the
 * sink.
 */
using System;
using UnityEngine;

namespace BattleServer.Shared.UnityWrap
{
    internal class ErrorLogAsException : Exception
    {
        /// <summary>
        /// A null message becomes an empty string instead of throwing.
        /// </summary>
        public ErrorLogAsException(object message) : base((message ?? string.Empty).ToString())
        {

        }
    }

    public static class DebugWrap
    {
        static DebugWrap()
        {
            EnableLogLevel = LogLevel.Warning;
            write = (logLevel, message) =>
            {
                // Write can replace this sink; the default hands what the log calls let through
                // (by EnableLogLevel, or forced) to Unity's log at its level.
                if (logLevel >= LogLevel.Error) Debug.LogException((Exception)message);
                else if (logLevel == LogLevel.Warning) Debug.LogWarning(message);
                else Debug.Log(message);
            };
        }

        public static LogLevel EnableLogLevel { get; set; }

        private static Action<LogLevel, object> write;
        /// <summary>
        /// Write can only be set, never read. Because write is called without a null check,
        /// assigning null makes every log call that passes its filter throw.
        /// </summary>
        public static Action<LogLevel, object> Write { set { write = value; } }

        public static void SaveLog(object message, bool enableConsoleDisp = false)
        {
            Log(message, enableConsoleDisp);
        }

        public static void Log(object message, bool enableConsoleDisp = false)
        {
            if (message != null)
            {
                // Messages over 10000 characters are sent in 10000-character chunks; for example,
                // 25000 characters go out as 10000, 10000 and 5000. Shorter text runs the loop
                // once and passes the original object. An empty string makes len 0, so nothing is
                // logged.
                var len = message.ToString().Length;
                var err = 10000;
                for (var i = 0; i < len; i += err)
                {
                    if (len > err)
                    {
                        var wr = message.ToString().Substring(i, Math.Min(err, len - i));
                        __Log(wr, enableConsoleDisp);
                    }
                    else
                    {
                        __Log(message, enableConsoleDisp);
                    }
                }
            }
        }

        /// <summary>
        /// The format helpers pass no force flag, so their output depends on EnableLogLevel alone.
        /// </summary>
        public static void LogFormat(string format, params object[] values)
        {
            Log(string.Format(format, values));
        }

        public static void LogInfoFormat(string format, params object[] values)
        {
            LogInfo(string.Format(format, values));
        }

        public static void LogWarningFormat(string format, params object[] values)
        {
            LogWarning(string.Format(format, values));
        }

        public static void LogErrorFormat(string format, params object[] values)
        {
            LogError(string.Format(format, values));
        }

        private static void __Log(object message, bool enableConsoleDisp = false)
        {
            // Debug-level output goes through only when forced, or when EnableLogLevel is Debug or
            // lower.
            if (enableConsoleDisp || EnableLogLevel <= LogLevel.Debug)
                write(LogLevel.Debug, message);
        }

        /// <summary>
        /// レベルインフォがOFFの時にはflashに出力しない。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="enableConsoleDisp">強制的に表示させたい時にtrueを代入</param>
        public static void LogInfo(object message, bool enableConsoleDisp = false)
        {
            if (enableConsoleDisp || EnableLogLevel <= LogLevel.Info)
                write(LogLevel.Info, message);
        }


        public static void LogError(object message)
        {
            // Errors are wrapped as an exception so the default sink shows them through Unity's
            // exception log with a stack trace, regardless of EnableLogLevel.
            LogException(new ErrorLogAsException(message));
        }

        /// <summary>
        /// レベルワーニングがOFFの時にはflashに出力しない。
        /// </summary>
        /// <param name="message"></param>
        public static void LogWarning(object message)
        {
            // There is no force flag here; warnings depend only on EnableLogLevel.
            if (EnableLogLevel <= LogLevel.Warning)
                write(LogLevel.Warning, message);
        }

        public static void LogException(Exception err)
        {
            // Always written, with no level check.
            write(LogLevel.Error, err);
        }
    }
}
