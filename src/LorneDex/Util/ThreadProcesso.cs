using System;
using System.Threading;

namespace LorneDex.Util {
    /// <summary>
    /// Uma instancia dessa classe é uma instancia da classe Thread, porém com métodos de Pause, Play e Stop para gerenciamento.
    /// </summary>
	public abstract class ThreadProcesso
	{
        /// <summary>
        /// Flag com informação se deve permanecer rodando.
        /// </summary>
		bool continuar;
        /// <summary>
        /// Id da thread a ser iniciada.
        /// </summary>
		Thread thr;
        /// <summary>
        /// Flag com informação se está pausado.
        /// </summary>
		protected bool pause;
        /// <summary>
        /// Tempo para próximo loop.
        /// </summary>
		protected int timeWait;

		
        /// <summary>
        /// Toda Subclasse deve implementar essa função que será rodada de tempos em tempos.
        /// </summary>
		protected abstract void Processar();
		
        /// <summary>
        /// Cria uma nova instância de ThreadProcesso
        /// </summary>
		protected ThreadProcesso()
		{
			// New instances begin unpaused and not running; the 10000 ms default wait between
			// passes can be changed by subclasses through timeWait.
			pause = false;
			IsRunning = false;
			timeWait = 10000;
		}
		/// <summary>
        /// Função para saber se a thread está rodando.
        /// </summary>
        public bool IsRunning
		{
			get;
            private set;
		}

        /// <summary>
        /// Para a thread.
        /// </summary>
		public void Stop()
		{
			lock(this)
			{
				// Only ends the loop after the current Processar call and its sleep finish, so a
				// stop can take up to timeWait to take effect.
				continuar = false;
			}
		}
        /// <summary>
        /// Pausa a thread.
        /// </summary>
		public void Pause()
		{
			lock(this)
			{
				pause = true;
			}
		}		
        /// <summary>
        /// Verifica se a thread está pausada.
        /// </summary>
        /// <returns></returns>
		public bool IsPaused()
		{
			// Read without the lock; the value may lag a concurrent Pause or Play call.
			return pause;
		}
        /// <summary>
        /// Reinicia a thread.
        /// </summary>
        public void Play()
		{
			lock(this)
			{
				pause = false;
			}
		}
        /// <summary>
        /// Começa a thread.
        /// </summary>
        public void Start()
		{
			lock(this)
			{
				// Guards against starting a second worker thread while the first is still marked
				// as running.
				if(IsRunning)
				{
					return;
				}
				// Set inside the lock before the thread starts, so a second Start call made right
				// away returns instead of creating another thread.
				IsRunning = true;
				continuar = true;
				thr = new Thread(new ThreadStart(Run));
				thr.Start();
			}
		}
        /// <summary>
        /// Função que serve para ser rodada de tempos em tempos.
        /// </summary>

        public void Run()
		{
			IsRunning = true;
			do
			{
				// While paused, Processar is not called; the loop polls every 10 ms until Play
				// clears the flag or Stop ends the thread.
				if(pause)
				{
					do
					{
						try
						{
							Thread.Sleep(10);
						}							
						catch(Exception e) { }
					}
					while(pause && continuar);
				}
				// Any exception thrown by Processar leaves Run, ends the thread and leaves
				// IsRunning true, so Start will not restart it.
				Processar();

				try
				{
					Thread.Sleep(timeWait);
				}
				catch(Exception e)
				{
				}
			}
			while(continuar);
			// Cleared only after the loop ends normally, which lets Start create a new thread
			// afterwards.
			lock(this)
			{
				IsRunning = false;
			}
		}
	}
}
