/*
 * Static wrappers over Debug.unityLogger that prefix every tag with a local timestamp and map each
 * method to a log type. debug and info both log as LogType.Log, warn logs as Warning, and error
 * and exception log as Error.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace CyneLor
{
    public class Logger
    {
        public static string addTime(string tag)
        {
            // The stamp is local time as year-month-day, then hour:minute:second:millisecond with
            // a colon before the milliseconds, in brackets before the tag.
            return "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + "] " + tag;
        }

        public static void debug(string tag, string message)
        {
            tag = addTime(tag);
            Debug.unityLogger.Log(tag, message);
        }

        public static void debug(string tag, string message, params object[] args)
        {
            tag = addTime(tag);
            // The args overloads use string.Format, so message must be a valid format string: an
            // unmatched brace or an index past the end of args throws FormatException.
            Debug.unityLogger.Log(tag, string.Format(message, args));
        }

        public static void info(string tag, string message)
        {
            tag = addTime(tag);
            Debug.unityLogger.Log(LogType.Log, tag, message);
        }

        public static void info(string tag, string message, params object[] args)
        {
            tag = addTime(tag);
            Debug.unityLogger.Log(LogType.Log, tag, string.Format(message, args));
        }

        public static void warn(string tag, string message)
        {
            tag = addTime(tag);
            Debug.unityLogger.Log(LogType.Warning, tag, message);
        }

        public static void error(string tag, string message)
        {
            tag = addTime(tag);
            Debug.unityLogger.Log(LogType.Error, tag, message);
        }

        public static void error(string tag, string message, params object[] args)
        {
            tag = addTime(tag);
            Debug.unityLogger.Log(LogType.Error, tag, string.Format(message, args));
        }

        public static void exception(string tag, string message, Exception e)
        {
            tag = addTime(tag);
            Debug.unityLogger.Log(LogType.Error, tag, message);
            // The exception goes out through LogException as a second, separate entry that carries
            // no tag.
            Debug.unityLogger.LogException(e);
        }

        public static void exception(string tag, string message, Exception e, params object[] args)
        {
            tag = addTime(tag);
            Debug.unityLogger.Log(LogType.Error, tag, string.Format(message, args));
            Debug.unityLogger.LogException(e);
        }
    }
}
