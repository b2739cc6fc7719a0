using System;
using System.Threading;
using LorneDex.Logger;
using LorneDex.Logger.Log;
using NetExpressUpdaterUtil.Log;

namespace NetExpressUpdaterServerMessage.Tcp
{
    public class Program
    {
        /// <summary>
        /// Inicia o servidor de requisições do serviço e espera até que ele pare.
        /// </summary>
        public static void Main()
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, "Program") { Funcao = "Main" };
            log.Log("Iniciando o serviço.", SLogLevel.INFO);

            ServidorMensagemServico.Instance.Iniciar(true);

            log.Log("Serviço encerrado.", SLogLevel.INFO);
            // O gravador roda em thread própria: espera a fila esvaziar e o encerra.
            while (!SLogQueueGravador.Instance.Queue.IsEmpty())
                Thread.Sleep(100);
            SLogQueueGravador.Instance.Stop();
        }
    }
}
