/*
 * Returns named log4net loggers. When the repository is not yet configured, it first loads
 * log4net's XML configuration from the application config. getLog() and Logger.Error use the
 * logger named Privenex.
 */
using log4net;

namespace Privenex.Util.Log
{
    public static class MyLog
    {
        public static ILog getLog()
        {
            return getLog("Privenex");
        }

        public static ILog getLog(string nombre)
        {
            if (!LogManager.GetRepository().Configured)
                log4net.Config.XmlConfigurator.Configure();
            return LogManager.GetLogger(nombre);
        }
    }

    public static class Logger
    {
        public static void Error(string mensaje)
        {
            MyLog.getLog().Error(mensaje);
        }
    }
}
