/*
 * Routes logger-style calls to Unity's console: GetLogger ignores the type and returns a fresh
 * Logger, whose Debug and Info calls both go to Debug.Log and whose Error calls go to
 * Debug.LogError.
 */
using System;
using UnityEngine;

namespace JumpBall.Master
{
    internal class LogManager
    {
        public static Logger GetLogger(Type type)
        {
            return new Logger();
        }
    }

    public class Logger
    {
        /// <summary>
        /// Internal constructor, so code outside the assembly gets loggers only through
        /// LogManager.GetLogger.
        /// </summary>
        internal Logger()
        {
        }

        public void Debug(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void Info(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void Error(object message)
        {
            UnityEngine.Debug.LogError(message);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogErrorFormat(format, args);
        }
    }
}
