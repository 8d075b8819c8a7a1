using NLog;

namespace PriteTec.Common
{
    /// <summary>
    /// Level-checked wrappers over an NLog Logger. Each method first tests whether its level is
    /// enabled and logs only then. Callers pass their own class logger, and a null logger throws.
    /// </summary>
    public class RalneRo
    {
        public static void Debug(Logger logger, string message)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(message);
            }
        }

        public static void Info(Logger logger, string message)
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(message);
            }
        }

        public static void Warn(Logger logger, string message)
        {
            if (logger.IsWarnEnabled)
            {
                logger.Warn(message);
            }
        }

        public static void Error(Logger logger, string message)
        {
            if (logger.IsErrorEnabled)
            {
                logger.Error(message);
            }
        }

        public static void Fatal(Logger logger, string message)
        {
            if (logger.IsFatalEnabled)
            {
                logger.Fatal(message);
            }
        }

        public static void Trace(Logger logger, string message)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace(message);
            }
        }
    }
}
