using System;
using LorneDex.Logger.Log;

namespace LorneDex.Logger.Appends {
    /// <summary>
    /// Classe de append de log em arquivo por meio da fila do gravador assincrono.
    /// </summary>
    public class FileAppenderQueue : AppenderImpl {
        /// <summary>
        /// Fila de logs do gravador.
        /// </summary>
        SLogQueue queue;

        /// <summary>
        /// Construtor que configura o arquivo do gravador e o coloca para rodar.
        /// </summary>
        /// <param name="gravador">Gravador dos logs.</param>
        /// <param name="nomeArquivo">Nome do arquivo que deve receber os logs.</param>
        public FileAppenderQueue(SLogQueueGravador gravador, String nomeArquivo) {
            queue = gravador.Queue;
            // A running writer is paused so that it stops draining while the file name changes,
            // then resumed.
            if (gravador.IsRunning) {
                gravador.Pause();
                gravador.NomeArquivoLog = nomeArquivo;
                gravador.Play();
            }
            else {
                // Starting is a no-op if the writer is already running.
                gravador.NomeArquivoLog = nomeArquivo;
                gravador.Start();
            }
        }

        /// <summary>
        /// Faz o append do log na fila do gravador.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <returns>Se fez append.</returns>
        public override bool Append(String log) {
            queue.Add(log);
            return true;
        }

        /// <summary>
        /// Refaz o appender.
        /// </summary>
        public override void Renew() {
        }
    }
}
