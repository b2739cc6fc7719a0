using System;
namespace LorneDex.Logger {

    /// <summary>
    /// Informação para salvar no log.
    /// </summary>
    public class SLogInfo {

        /// <summary>
        /// Data e hora que ocorreu a mensagem.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        public DateTime Time {
            get;
            set;
        }

        /// <summary>
        /// Nome do usuario que causou a mensagem do log.
        /// </summary>
        /// <value>
        /// The usuario.
        /// </value>
        public String Usuario {
            get;
            set;
        }

        /// <summary>
        /// id da sessão onde aconteceu o fato gerador da mensagem do log.
        /// </summary>
        /// <value>The session identifier.</value>
        public String SessionId {
            get;
            set;
        }

        /// <summary>
        /// IP da máquina que causou a ação que gerou a mensagem do log.
        /// </summary>
        /// <value>The ip.</value>
        public String IP {
            get;
            set;
        }

        /// <summary>
        /// Aplicação que gerou a mensagem do log.
        /// </summary>
        /// <value>
        /// The sistema.
        /// </value>
        public String Sistema {
            get;
            set;
        }

        /// <summary>
        /// Classe que gerou a mensagem do log.
        /// </summary>
        /// <value>
        /// The classe.
        /// </value>
        public String Classe {
            get;
            set;
        }

		/// <summary>
        /// Método que gerou a mensagem do log.
        /// </summary>
        /// <value>
        /// The funcao.
        /// </value>
		public String Funcao {
            get;
            set;
        }

		/// <summary>
		/// Número da linha que gerou a mensagem do log.
		/// </summary>
		/// <value>
		/// The numero linha.
		/// </value>
		public int NumeroLinha {
            get;
            set;
        }

        /// <summary>
        /// Mensagem do log.
        /// </summary>
        /// <value>
        /// The mensagem.
        /// </value>
        public String Mensagem {
            get;
            set;
        }

        /// <summary>
        /// Nível da mensagem gravada por último.
        /// </summary>
        private SLogLevel level;

        /// <summary>
        /// Exceção que pode ter causado a mensagem do log.
        /// </summary>
        /// <value>
        /// The excecao.
        /// </value>
        public Exception Excecao {
            get;
            set;
        }

        /// <summary>
		/// Logger que será usado para essa informação.
		/// </summary>
		/// <value>
		/// The logger.
		/// </value>
		public SLogger Logger {
			get;
			set;
		}

        /// <summary>
        /// Inicializa uma informação do log.
        /// </summary>
        /// <param name="logger">Logger que deverá gravar o log.</param>
        /// <param name="classe">Nome da classe que chamou o gravador de log.</param>
        public SLogInfo(SLogger logger, String classe) {
            this.Logger = logger;
			Classe = classe;
			// Copies the application name from the logger only when it has one.
			if (logger.Sistema!=null && logger.Sistema.Length>0) {
                Sistema = logger.Sistema;
            }
        }

        /// <summary>
        /// Inicializa uma informação do log.
        /// </summary>
        /// <param name="logger">Logger que deverá gravar o log.</param>
        /// <param name="classe">Nome da classe que chamou o gravador de log.</param>
        /// <param name="usuario">Login do usuário que fez a ação.</param>
        /// <param name="sessionID">Id da sessão do Usuário.</param>
        public SLogInfo(SLogger logger, String classe, String usuario, String sessionID) {
			this.Logger = logger;
			Classe = classe;
            Usuario = usuario;
            SessionId = sessionID;
            if (logger.Sistema != null && logger.Sistema.Length > 0) {
                Sistema = logger.Sistema;
            }
        }
		/// <summary>
		/// Inicializa uma informação do log.
		/// </summary>
		/// <param name="logger">Logger que deverá gravar o log.</param>
		/// <param name="obj">Objeto que chamou o gravador de log.</param>
		public SLogInfo(SLogger logger, object obj) {
            this.Logger = logger;
            // Stores the short type name without the namespace; a null obj throws.
            Classe = obj.GetType().Name;
            if (logger.Sistema != null && logger.Sistema.Length > 0) {
                Sistema = logger.Sistema;
            }
        }

        /// <summary>
        /// Cria uma separação no arquivo de log. Manda uma informação para o próprio logger para manter consistencia em caso de gerenciamento via fila.
        /// </summary>
        public void Separate() {
            // Sent at FATAL so the separator passes any level filter.
            this.Logger.Fatal("\r\n************************************** | **************************************\r\n");
		}
        /// <summary>
        /// Grava o log no logger, de acordo com o nível de log. Se for DEBUG vai dar debug.
        /// </summary>
        /// <param name="mensagem"></param>
        public void Log(String mensagem) {
            // Logs at the logger's own configured level, so the message always passes that
            // logger's filter.
            this.Log(mensagem, this.Logger.Level);
		}
        /// <summary>
        /// Grava de acordo com um nível de log.
        /// </summary>
        /// <param name="mensagem">Mensagem</param>
        /// <param name="level">Nível</param>
        public void Log(String mensagem, SLogLevel level) {
			// The timestamp is taken at each call, so reusing the instance overwrites the time and
			// message of earlier calls.
			Time = DateTime.Now;
			Mensagem = mensagem;
			this.level = level;
			try {
				switch(level) {
					case SLogLevel.DEBUG :
						this.Logger.Debug(this);
						break;

					case SLogLevel.INFO :
						this.Logger.Info(this);
						break;

					case SLogLevel.WARN :
						this.Logger.Warn(this);
						break;

					case SLogLevel.ERROR :
						this.Logger.Error(this);
						break;
					case SLogLevel.FATAL :
						this.Logger.Fatal(this);
						break;
				}
			}
			catch(Exception e) {
			}
		}
        /// <summary>
        /// Grava com um nível de log e informação de exceção.
        /// </summary>
        /// <param name="mensagem">Mensagem</param>
        /// <param name="level">Nível</param>
        /// <param name="ex">Execessão envolvida.</param>
        public void Log(String mensagem, SLogLevel level, Exception ex) {
			Excecao = ex;
			this.Log(mensagem, level);
			Excecao = null;
        }
        /// <summary>
        /// Fornece a instância para o logger.
        /// </summary>
        /// <returns></returns>
        public string GetLevelString() {
            String levelString="";
            // Reports the level of the message being logged.
            switch (this.level) {
                case SLogLevel.DEBUG:
                    levelString = "DEBUG";
                    break;

                case SLogLevel.INFO:
                    levelString = "INFO";
                    break;

                case SLogLevel.WARN:
                    levelString = "WARN";
                    break;

                case SLogLevel.ERROR:
                    levelString = "ERROR";
                    break;

                case SLogLevel.FATAL:
                    levelString = "FATAL";
                    break;

                default:
                    levelString = "INFO";
                    break;
            }
            return levelString;
        } 


	}
}
