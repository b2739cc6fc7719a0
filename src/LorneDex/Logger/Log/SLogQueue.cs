using System.Collections.Generic;
using System.Runtime.CompilerServices;
/// <summary>
/// Classe responsável por gerenciar fila de log.
/// </summary>
namespace LorneDex.Logger.Log {
    /// <summary>
    /// Fila para log.
    /// </summary>
	public partial class SLogQueue
	{
        /// <summary>
        /// Tamanho máximo da fila.
        /// </summary>
		protected int maxSize;

        /// <summary>
        /// Reseta a instância da fila.
        /// </summary>
        public void ResetInstance()
        {
            // Later calls to Instance create a new, empty queue; writers and appenders holding the
            // old one keep using it.
            instance = null;
        }
        /// <summary>
        /// Esvazia fila.
        /// </summary>
        public void Empty()
		{
			queue.Clear();
		}

        /// <summary>
        /// Fornece a a primeira string da fila.
        /// </summary>
        /// <returns></returns>
        public string GetFirstString()
		{
		  // Throws InvalidOperationException if the queue is empty.
		  return queue.Peek();
		}
        /// <summary>
        /// Adiciona elemento na fila.
        /// </summary>
        /// <param name="message"></param>
		public void AddFirst(string message)
		{
			// Despite the name, adds to the end of the queue, the same as Add.
			queue.Enqueue(message);
        }

        /// <summary>
        /// Tamanho máximo da fila.
        /// </summary>
        /// <value>
        /// Tamanho máximo da fila.
        /// </value>
        public int QueueMaxSize
        {
			get
			{
				return this.maxSize;
			}
			set
			{
				maxSize = value;
			}
        }
    }
}
