/*
 * Extension methods that log a message or an exception at a chosen level for the object they are
 * called on. Each call looks up a logger named after the caller's type, stores it in the
 * per-thread Log property and logs through it straight away.
 */
using System;
using System.Diagnostics;
using log4net;
using log4net.Core;
using log4net.Layout.Pattern;

namespace EldaRo.ToolCommon.LogHelpers
{
    public static class LogHelper
    {
        // One logger per thread, so a call on another thread cannot swap it before it is used.
        [field: ThreadStatic]
        private static ILog Log
        {
            get; set;
        }
        public static void LogInfo<T>(this T t, object message) where T : class
        {
            // When t is itself a Type, as in typeof(SerializeHelper).LogError, the logger is named
            // for that type; otherwise it is named for t's runtime type. A null t throws before
            // anything is logged.
            Log = LogManager.GetLogger(t as Type ?? t.GetType());
            Log.Info(message);
        }

        public static void LogDebug<T>(this T t, object message) where T : class
        {
            Log = LogManager.GetLogger(t as Type ?? t.GetType());
            Log.Debug(message);
        }
        public static void LogError<T>(this T t, object message) where T : class
        {
            Log = LogManager.GetLogger(t as Type ?? t.GetType());
            Log.Error(message);
        }
        public static void LogError<T>(this T t, Exception e) where T : class
        {
            Log = LogManager.GetLogger(t as Type ?? t.GetType());
            // The exception is passed as the message object, so its rendered text becomes the
            // logged message.
            Log.Error(e);
        }

        public static void LogFatal<T>(this T t, object message) where T : class
        {
            Log = LogManager.GetLogger(t as Type ?? t.GetType());
            Log.Fatal(message);
        }

        public static void LogFatal<T>(this T t, Exception e) where T : class
        {
            Log = LogManager.GetLogger(t as Type ?? t.GetType());
            Log.Fatal(e);
        }
        public static void LogWarn<T>(this T t, object message) where T : class
        {
            Log = LogManager.GetLogger(t as Type ?? t.GetType());
            Log.Warn(message);
        }

    }
}
