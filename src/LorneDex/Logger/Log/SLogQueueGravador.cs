using System;
using System.IO;
using System.Text;
using LorneDex.Util;
using System.Runtime.CompilerServices;

/// <summary>
/// Classe que gravará os logs
/// </summary>
namespace LorneDex.Logger.Log {
    /// <summary>
    /// Classe responsavel por gravar logs de forma assincrona.
    /// </summary>
    public class SLogQueueGravador : ThreadProcesso{

        /// <summary>
        /// Contador de erros de escrita.
        /// </summary>
		protected int contadorErrosEscrita;
        /// <summary>
        /// Instancia unica para implementar o singleton.
        /// </summary>
        protected static SLogQueueGravador instance;
        /// <summary>
        /// Data da última verificação da idade dos logs.
        /// </summary>
        protected DateTime ultimaVerificacaoIdadeLogs;
        /// <summary>
        /// Data da última verificação do tamanho dos logs.
        /// </summary>
        protected DateTime ultimaVerificacaoTamanhoLogs;
        /// <summary>
        /// Nome do arquivo a ser gravado.
        /// </summary>
		protected string nomeArquivoLog;
        /// <summary>
        /// Limit for the total size of all log files in MB, 2048 by default.
        /// </summary>
        protected long maxSizeLogMB=2 * 1024;

        private SLogQueue queue;
        /// <summary>
        /// Tamanho máximo do arquivo de log.
        /// </summary>
		protected long tamanhoMaxArquivoLog;
        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="queue"></param>
        protected SLogQueueGravador(SLogQueue queue)
		{
			// The writer drains the queue every 5 seconds instead of the base class default of 10.
			timeWait = 5000;
			DiasLogsArmazenamento = 30;
			ultimaVerificacaoIdadeLogs = System.DateTime.Now;
			ultimaVerificacaoTamanhoLogs = ultimaVerificacaoIdadeLogs;
			// Value in MB; AnalisarLogs never uses a per-file limit below 100.
			tamanhoMaxArquivoLog = 100;
			this.queue = queue;
			nomeArquivoLog="";
		}

        /// <summary>
        /// Retorna a instancia.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static SLogQueueGravador Instance {
            // Synchronized so concurrent first calls create a single writer bound to the shared
            // queue.
            [MethodImpl(MethodImplOptions.Synchronized)]
			get {
                if (instance == null)
                {
                    instance = new SLogQueueGravador( SLogQueue.Instance);
                }
                return instance;
            }
        }

        /// <summary>
        /// Coloca o nome do arquivo da gravação de logs.
        /// </summary>
		public string NomeArquivoLog {
            protected get {
                return nomeArquivoLog;
            }
			set
			{
				nomeArquivoLog = value;
				// Setting the name creates its parent directories; a name with no parent directory
				// throws here.
				Utils.ValidarCaminho(Directory.GetParent(nomeArquivoLog).FullName);
			}
        }
        /// <summary>
        /// Máximo tamanho permitido para cada arquivo de log gerado.
        /// </summary>
        /// <value>
        /// The maximum size of the Log file.
        /// </value>
		protected long TamanhoMaxArquivoLog {
			get {
				return tamanhoMaxArquivoLog;
			}
			set {
				lock(this)
				{
					tamanhoMaxArquivoLog = value;
				}
			}
        }
        /// <summary>
        /// Máximo tamanho permitido para todos os arquivos de log juntos
        /// </summary>
        /// <value>
        /// The maximum size of the logs.
        /// </value>
        protected long MaxSizeLogMB
        {
            get
            {
                return maxSizeLogMB;
            }
            set
            {
                lock (this)
                {
                    maxSizeLogMB = value;
                }
            }
        }
        /// <summary>
        /// Máxima quantidade de dias de armazenamento de logs.
        /// </summary>
        protected int DiasLogsArmazenamento
		{
			get;
			set;
		}

        /// <summary>
        /// Função que trata os logs de tamanho, idade, e salva em arquivo. 
        /// </summary>
        protected override void Processar() {
			// When the parent directory is missing, this pass only creates it and leaves writing
			// to the next pass.
			if(!File.Exists(NomeArquivoLog))
			{
				DirectoryInfo dir = Directory.GetParent(NomeArquivoLog);
				if(dir != null && !dir.Exists)
				{
					Utils.ValidarCaminho(Directory.GetParent(NomeArquivoLog).FullName);
					return;
				}
			}
			if(NomeArquivoLog!=null && NomeArquivoLog.Length>0)
			{
				// Rotation and cleanup run before the file is opened, so the writer never keeps a
				// handle on a file being renamed.
				AnalisarLogs();
				StreamWriter arq_saida = new StreamWriter(NomeArquivoLog, true, Encoding.Default);
				try
				{
					int contLinhas = 0;
					// Stops draining when paused so the file name can be changed between passes;
					// lines still in the queue wait for the next pass.
					while(!queue.IsEmpty() && !pause)
					{
						// Every 100000 lines the file is closed and rechecked, so one large
						// backlog cannot grow a file far past the size limit.
						if(contLinhas == 100000)
						{
							arq_saida.Close();
							AnalisarLogs();
							contLinhas = 0;
							arq_saida = new StreamWriter(NomeArquivoLog, true, Encoding.Default);
						}
						// The queue is not locked here; producers calling Add on other threads
						// share it without synchronisation.
						string log = queue.Remove();
						Append(log, arq_saida);
						contLinhas ++;
					}
					arq_saida.Close();
				}
				catch(DirectoryNotFoundException dirException)
				{
					if (arq_saida != null) {
						try {
							arq_saida.Close();
						}
						catch (System.IO.IOException e) {
						}
					}
					Utils.ValidarCaminho(Directory.GetParent(NomeArquivoLog).FullName);
				}
				finally
				{
					arq_saida.Close();
				}
			}
		}
        /// <summary>
        /// Analisa a criação de novos logs e criação de novo arquivo de log, também verifica se devem ser deletados arquivos antigos.
        /// </summary>
		private void AnalisarLogs()
		{
			CleanOldFileLogs();
			CleanBigFilesSize();
			// Per-file limit in MB, never below 100.
			long maxFileSize = TamanhoMaxArquivoLog > 100 ? TamanhoMaxArquivoLog : 100;
			AnalisarArquivo(NomeArquivoLog, maxFileSize);
        }

        /// <summary>
        /// Método que faz append do log no arquivo.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="saida">Stream do arquivo.</param>
        private void Append(string log, StreamWriter saida)
		{
			try {
				saida.WriteLine(log);
			}
			catch(Exception e) { }
		}

		/// <summary>
		/// Método que faz a análise do arquivo.
		/// </summary>
		/// <param name="nomeArquivo">Nome do arquivo.</param>
		private string AnalisarArquivo(string nomeArquivo)
		{
			FileInfo arquivo = new FileInfo(nomeArquivo);
			if (arquivo.Exists) {
				DateTime lastWriteDate = arquivo.LastWriteTime;
				DateTime newDate = DateTime.Now;
				// A file last written on a different calendar day is renamed with today's date,
				// which frees the configured name for a new file.
				if (lastWriteDate.Year != newDate.Year) {
					nomeArquivo = Utils.ColocarDataNomeArquivo(nomeArquivo);
				}
				else if (lastWriteDate.Month != newDate.Month) {
					nomeArquivo = Utils.ColocarDataNomeArquivo(nomeArquivo);
				}
				else if (lastWriteDate.Day != newDate.Day) {
					nomeArquivo = Utils.ColocarDataNomeArquivo(nomeArquivo);
				}
			}
			return nomeArquivo;
		}

		/// <summary>
		/// Método que faz a análise do arquivo e seu tamanho máximo.
		/// </summary>
		/// <param name="nomeArquivo">Nome do arquivo.</param>
		/// <param name="maxFileSize">Tamanho máximo do arquivo em MB.</param>
		private void AnalisarArquivo(string nomeArquivo, long maxFileSize) {
			nomeArquivo = AnalisarArquivo(nomeArquivo);
			FileInfo arquivo = new FileInfo(nomeArquivo);
			if (arquivo.Exists) {
				// The limit is in MB, e.g. 100 gives 104,857,600 bytes.
				if (arquivo.Length > maxFileSize * 1024 * 1024) {
					// tokens[0] is the path without the extension; tokens[1] is the extension with
					// its dot, or empty.
					string[] tokens = { nomeArquivo.Substring(0, nomeArquivo.Length - Path.GetExtension(nomeArquivo).Length), Path.GetExtension(nomeArquivo) };
					int cont = 1;
					// Looks for the first free counter, e.g. "app20240305_1.log", then "_2", and
					// so on.
					while(true) {
						FileInfo f = new FileInfo(tokens[0] + Util.Utils.GetDataAtualArquivo(nomeArquivo) + "_" + cont + tokens[1]);
						if (!f.Exists) {
							break;
						}
						cont ++;
					}
					Util.Utils.AlterarNomeArquivo(nomeArquivo, tokens[0] + Util.Utils.GetDataAtualArquivo(nomeArquivo) + "_" + cont + tokens[1]);
				}
			}
		}

        /// <summary>
        /// Método que deleta os logs muito antigos (LOG_RETENTION).
        /// </summary>
		private void CleanOldFileLogs()
		{
			TimeSpan periodo = DateTime.Now - ultimaVerificacaoIdadeLogs;
			// Age cleanup runs at most once per elapsed day since the last check, even though
			// AnalisarLogs calls it on every pass.
			if (periodo.Days > 0) {
				FileInfo logFile = new FileInfo(NomeArquivoLog);
				System.IO.FileInfo[] fileInfoArray = logFile.Directory.GetFiles("*.log");
				foreach (System.IO.FileInfo fileInfo in fileInfoArray) {
					DateTime lastWriteDate = fileInfo.LastWriteTime;
					int passedDays = (DateTime.Now - lastWriteDate).Days;
					// Any *.log file in the log directory not written for more than
					// DiasLogsArmazenamento days is deleted, including files this writer did not
					// create.
					if (passedDays > DiasLogsArmazenamento) {
						fileInfo.Delete();
					}
				}
				ultimaVerificacaoIdadeLogs = DateTime.Now;
			}
        }

        /// <summary>
        /// Método que deleta os arquivos de log mais antigos excedendo tamanho MAX_SIZE
        /// </summary>
		private void CleanBigFilesSize()
		{
				CleanBigFilesSize(NomeArquivoLog, maxSizeLogMB);
				ultimaVerificacaoTamanhoLogs = DateTime.Now;
        }

        /// <summary>
        /// Método que deleta os arquivos de log mais antigos excedendo tamanho MAX_SIZE
        /// </summary>
        /// <param name="nomeArquivoLog">Nome do arquivo log.</param>
        /// <param name="maxSizeLogMB">Tamanho máximo do arquivo.</param>
        private void CleanBigFilesSize(String nomeArquivoLog, long maxSizeLogMB)
		{
			if (File.Exists(nomeArquivoLog)) {
				FileInfo logFile = new FileInfo(nomeArquivoLog);
				String logName = logFile.Name;
				DirectoryInfo dirInfo = logFile.Directory;
				FileInfo arquivoMaisAntigo = null;
				// Counts every file, subdirectories included, whose name starts with the log base
				// name, so rotated and dated copies add to the total.
				FileInfo[] fileInfoArray = dirInfo.GetFiles(logName.Split('.')[0] + "*", SearchOption.AllDirectories);
				long somatorioTamanhoArquivos = 0;
				foreach (FileInfo fileInfo in fileInfoArray) {
					// Each file is rounded down to whole MB, so files under 1 MB add nothing to
					// the total.
					somatorioTamanhoArquivos += fileInfo.Length/(1024*1024);
					if (arquivoMaisAntigo != null) {
						if (fileInfo.LastWriteTime < arquivoMaisAntigo.LastWriteTime) {
							arquivoMaisAntigo = fileInfo;
						}
					}
					else {
						arquivoMaisAntigo = fileInfo;
					}
				}
				// Deletes only the oldest file and checks again with the same limit.
				if (somatorioTamanhoArquivos > maxSizeLogMB) {
					arquivoMaisAntigo.Delete();
					CleanBigFilesSize(nomeArquivoLog, maxSizeLogMB);
				}
			}
        }
        /// <summary>
        /// Fila de logs.
        /// </summary>
        /// <returns>Fila de logs.</returns>
        public SLogQueue Queue
		{
			get { return queue; }
		}
    }

}
