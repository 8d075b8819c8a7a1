/*
 * Logs an unhandled exception's message, stack trace and source at error level. Its signature
 * matches UnhandledExceptionEventHandler, so it can be attached to AppDomain.UnhandledException.
 */
using NLog;
using System;

namespace PriteTec.Common
{
    public class PriteTecExceptionHandler
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static void Handle_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if(e==null || e.ExceptionObject == null)
            {
                RalneRo.Error(logger, "FATAL ERROR");
                return;
            }
            Exception excObject = (Exception)e.ExceptionObject;
            RalneRo.Error(logger, excObject.Message);
            RalneRo.Error(logger, excObject.StackTrace);
            RalneRo.Error(logger, excObject.Source);
        }
    }
}
