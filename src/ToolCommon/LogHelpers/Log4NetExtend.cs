/*
 * Adds an ENGINE log level and ILog extension methods that log at it. Each call registers the
 * level in the logger's repository if it is missing, then logs the event.
 */
using log4net.Core;
using System;
using System.Reflection;

namespace EldaRo.ToolCommon.LogHelpers
{
    public static class Log4NetExtend
    {
        /// <summary>
        /// Shares Finer's numeric value, so a logger whose threshold is DEBUG or higher drops
        /// ENGINE events.
        /// </summary>
        public static readonly Level EngineLevel = new Level(Level.Finer.Value, "ENGINE");
        private static void AddEngineLevel(log4net.ILog log)
        {
            if (!log.Logger.Repository.LevelMap.AllLevels.Contains(EngineLevel))
            {
                log.Logger.Repository.LevelMap.Add(EngineLevel);
            }
        }

        public static void Engine(this log4net.ILog log, object message)
        {
            AddEngineLevel(log);
            // Passing this class as the boundary type lets log4net skip these frames when it
            // records caller location.
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, EngineLevel, message, null);
        }
        public static void EngineFormat(this log4net.ILog log, string message, params object[] args)
        {
            AddEngineLevel(log);
            // A malformed format string throws FormatException here, before anything is logged.
            var result = String.Format(message, args);
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, EngineLevel, result, null);
        }
    }
}
