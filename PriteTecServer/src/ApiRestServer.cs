/*
 * A Grapevine REST server whose four lifecycle hooks are bound in the constructor to methods that
 * each pass a fixed message and the class logger to RalneRo.Debug.
 */
using Grapevine.Server;
using NLog;
using PriteTec.Common;

namespace PriteTec.Server
{
    public class ApiRestServer : RestServer
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public ApiRestServer(Grapevine.Server.IServerSettings options)
            : base(options)
        {
            // The hooks are assigned here, so any code that later replaces OnBeforeStart or the
            // other three hooks drops these messages.
            this.OnBeforeStart = OnBeforeStartImpl;
            this.OnAfterStart = OnAfterStartImpl;
            this.OnBeforeStop = OnBeforeStopImpl;
            this.OnAfterStop = OnAfterStopImpl;
        }

        public void OnBeforeStartImpl()
        {
            RalneRo.Debug(logger, "Api Server Before Start");
        }

        public void OnAfterStartImpl()
        {
            RalneRo.Debug(logger, "Api Server After Started");
        }

        public void OnBeforeStopImpl()
        {
            RalneRo.Debug(logger, "Api Server Before Stop");
        }

        public void OnAfterStopImpl()
        {
            RalneRo.Debug(logger, "Api Server After Stop");
        }
    }
}
