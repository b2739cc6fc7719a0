using LorneDex.Logger.Log;

/// <summary>
/// Classe que faz as definições de append do log.
/// </summary>
namespace LorneDex.Logger.Appends {
    /// <summary>
    /// Classe que faz o append da fila que salva os logs 'SLogQueue'.
    /// </summary>
    public class SLogQueueAppender : AppenderImpl {
        /// <summary>
        /// Fila de logs.
        /// </summary>
		SLogQueue queue = SLogQueue.Instance;

        /// <summary>
        /// Faz o append do log na fila de logs.
        /// </summary>
        /// <param name="log">Log</param>
        /// <returns>Boolean informando se foi possível fazer o append.</returns>
        public override bool Append(string log) {
			// Adding to the queue never fails, so this always reports success, even when no writer
			// drains the queue.
			queue.Add(log);
			return true;
        }
        /// <summary>
        /// Renova configurações da fila de log.
        /// </summary>
		public override void Renew() {
		}
    }
}
