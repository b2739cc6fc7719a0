using System;
using System.IO;
using LorneDex.Logger;
using LorneDex.Logger.Appends;
using LorneDex.Logger.Log;

namespace NetExpressUpdaterUtil.Log
{
    /// <summary>
    /// Logger do programa: grava pela fila do LorneDex em Log\NetExpressUpdater.log, na pasta do programa.
    /// </summary>
    public class NetExpressUpdaterLogger
    {
        private static SLogger _instance = null;

        public static SLogger Instance
        {
            get
            {
                if (_instance == null)
                {
                    String caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "NetExpressUpdater.log");
                    _instance = new SLogger(new FileAppenderQueue(SLogQueueGravador.Instance, caminho));
                    _instance.Sistema = "NetExpressUpdater";
                }

                return _instance;
            }
        }
    }
}
