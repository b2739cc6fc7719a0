/*
 * Keeps log lines in one shared first-in first-out queue reached through Instance; callers Add
 * lines and later Remove them in order, with enqueue, dequeue and clear done under a lock on the
 * queue.
 */
using System;
using System.Collections.Generic;

namespace LorneDex.Logger.Log
{
    public partial class SLogQueue
    {
        private static SLogQueue instance;
        private readonly Queue<string> queue;
        /// <summary>
        /// Limit on accepted entries, set to 1,000,000 in the constructor.
        /// </summary>
        private int tamanhoMaximo;

        protected SLogQueue()
        {
            queue = new Queue<string>();
            tamanhoMaximo = 1000000;
            maxSize = 10;
        }
        public static SLogQueue Instance
        {
            // Synchronized on a static getter locks on the type, so concurrent first calls create
            // only one instance.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                if (instance == null)
                {
                    instance = new SLogQueue();
                }
                return instance;
            }
        }
        public void Add(String log)
        {
            // This passes while the count is at most 1,000,000, so the queue can reach 1,000,001
            // entries; later lines are dropped silently.
            if (this.Size() <= this.tamanhoMaximo)
            {
                lock (this.queue)
                {
                    this.queue.Enqueue(log);
                }
            }
        }

        public String Remove()
        {
            String result = null;
            lock (this.queue)
            {
                // Dequeue throws InvalidOperationException on an empty queue, so check IsEmpty
                // before calling.
                result = queue.Dequeue();
            }
            return result;
        }

        public Boolean IsEmpty()
        {
            return this.queue.Count == 0;
        }

        public int Size()
        {
            return this.queue.Count;
        }

        public void Clear()
        {
            lock(this.queue)
            {
                this.queue.Clear();
            }
        }

    }
}
