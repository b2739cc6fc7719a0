using System.Collections.Generic;
using System.Runtime.CompilerServices;
/// <summary>
/// Classe responsável por gerenciar fila de log.
/// </summary>
namespace LorneDex.Logger.Log {
    /// <summary>
    /// Fila para log.
    /// </summary>
	public class SLogQueue
	{
        /// <summary>
        /// Tamanho máximo da fila.
        /// </summary>
		protected int maxSize;
        /// <summary>
        /// Fila de logs.
        /// </summary>
		Queue<string> queue;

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
        /// Instância única que implementa o singleton.
        /// </summary>
        private static SLogQueue instance;

        /// <summary>
        /// Construtor da fila, protegido, pois utiliza singleton.
        /// </summary>
        protected SLogQueue()
        {
			// maxSize is stored but never enforced; the queue grows without bound.
			maxSize = 10;
			queue = new Queue<string>();
        }
        
        /// <summary>
        /// Retorna a instância.
        /// </summary>
        /// <value>The instance.</value>
        public static SLogQueue Instance
        {
            // Only creating the instance is synchronized; the queue operations themselves are not
            // locked.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
				if(instance == null)
				{
					instance = new SLogQueue();
				}
				return instance;
            }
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
        /// Retira da fila.
        /// </summary>
        /// <returns></returns>
		public string Remove()
		{
		  // Throws InvalidOperationException if the queue is empty; callers check IsEmpty first.
		  string log = queue.Dequeue();
		  return log;
		}

        /// <summary>
        /// Verifica se a fila está vazia.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
		{
		  return queue.Count == 0;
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
        /// Adiciona elemento na fila.
        /// </summary>
        /// <param name="message"></param>
        public void Add(string message)
		{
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
