/*
 * A static front over a single log4net logger named after the application. Every overload funnels
 * into the level-based Log. That method formats the message, writes it only if its level is
 * enabled, and reports failure by returning false instead of throwing.
 */
using System;

using log4net;

using log4net.Core;

namespace NorbeRa
{
    public static class Logger
    {
        public static bool Log(string logEntry)
        {
            // The null becomes the args array, so the entry is logged at Debug exactly as given,
            // with no formatting.
            return Log(logEntry, null);
        }

        public static bool Log(string logEntry, params object[] args)
        {
            return Log(Level.Debug, logEntry, args);
        }

        public static bool Log(Level logLevel, string logEntry, Exception exception)
        {
            try
            {
                if (!Log(logLevel, logEntry))
                {
                    return false;
                }
                // Walks the chain of inner exceptions and writes one line per message at the same
                // level, before the stack trace goes out at Debug.
                for (Exception ex = exception;  ex != null;  ex = ex.InnerException)
                {
                    Log(logLevel, "EXCEPTION: {0}", ex.Message);
                }
                return Log(Level.Debug, exception.StackTrace);
            }
            catch (Exception)
            {
                return false;
            }

        }

        public static bool Log(Level logLevel, string logEntry, params object[] args)
        {
            try
            {
                string message = logEntry;
                // A malformed format string, or braces in text passed with an empty args array,
                // makes string.Format throw; the message then stays unformatted.
                try
                {
                    if (args != null)
                    {
                        message = string.Format(logEntry, args);
                    }
                }
                catch
                {
                }
                if (logLevel == Level.Error && logger.IsErrorEnabled)
                {
                    logger.Error(message);
                }
                else if (logLevel == Level.Info && logger.IsInfoEnabled)
                {
                    logger.Info(message);
                }
                else if (logLevel == Level.Debug && logger.IsDebugEnabled)
                {
                    logger.Debug(message);
                }
                else if (logLevel == Level.Warn && logger.IsWarnEnabled)
                {
                    logger.Warn(message);
                }
                else if (logLevel == Level.Fatal && logger.IsFatalEnabled)
                {
                    logger.Fatal(message);
                }
                // True only means nothing threw. A disabled level, or a level outside these five,
                // writes nothing and still returns true.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static ILog logger = LogManager.GetLogger(Constants.NorbeRa);

    }
}
