using System;

using NLog;


namespace telrara.Buses
{
    /// <summary>
    /// Статический объект - шина данных, используемая для работы с журналом событий системы. 
    /// </summary>
    public static class LogBus
    {
        // Logger
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each wrapper forwards to the public Logger field. Reassigning that field redirects all
        /// of them.
        /// </summary>
        public static void Info(string message)
        {
            Logger.Info(message);
        }

        public static void Warn(string message)
        {
            Logger.Warn(message);
        }

        public static void Error(string message)
        {
            Logger.Error(message);
        }

        public static void Error(Exception exception, string message)
        {
            Logger.Error(exception, message);
        }
    }
}
