using System;
using System.Collections.Generic;
using LorneDex.Logger.Appends;

namespace LorneDex.Logger {
    /// <summary>
    /// Classe que servirá para fazer logs.
    /// </summary>
    public class SLogger {
        /// <summary>
        /// Flag se está logando em debug.
        /// </summary>
		public const int DEBUG = 1;
        /// <summary>
        /// Flag se está logando em info.
        /// </summary>
        public const int INFO = 2;
        /// <summary>
        /// Flag se está logando em Warn.
        /// </summary>
        public const int WARN = 3;
        /// <summary>
        /// Flag se está logando em Erro.
        /// </summary>
		public const int ERROR = 4;
        /// <summary>
        /// Flag se está logando em fatal.
        /// </summary>
		public const int FATAL = 5;
        /// <summary>
        /// Lista do appends que serão usados para o log.
        /// </summary>
        protected List<IAppender> _appenders;

        /// <summary>
        /// Informa o nível de log que deverá ser escrito.
        /// </summary>
        /// <value>
        /// Nível de log.
        /// </value>
        public SLogLevel Level {
            // Defaults to DEBUG, the first enum value, so a new logger passes every message.
            get;
            set;
        }

        /// <summary>
        /// Aplicação que uutiliza o logger.
        /// </summary>
        /// <value>
        /// Sistema que utiliza o log.
        /// </value>
        public String Sistema {
            get;
            set;
        }

        /// <summary>
        /// Construtor da classe que inicializa o log.
        /// </summary>
        public SLogger() {
            _appenders = new List<IAppender>();
        }

        /// <summary>
        /// Construtor com definição do append do log. 
        /// </summary>
        public SLogger(IAppender appender) {
            _appenders = new List<IAppender>();
            _appenders.Add(appender);
        }

        /// <summary>
        /// Construtor com definição dos appends do log. 
        /// </summary>
        public SLogger(List<IAppender> appenders) {
			// The caller's list is used directly rather than copied, so later changes to it affect
			// this logger.
			_appenders = appenders;
        }

        /// <summary>
        /// Adicionar uma forma de append do log.
        /// </summary>
        /// <param name="appender"></param>
        public void AddAppender(IAppender appender) {
			_appenders.Add(appender);
		}

        /// <summary>
        /// Limpar os appends do log.
        /// </summary>
        public void ClearAppenders() {
			_appenders.Clear();
		}

        /// <summary>
        /// Define o nível do log.
        /// </summary>
        /// <param name="level">Nível do log a ser definido.</param>
        public void SetLevel(String level) {
            // Matching ignores case; unknown names keep the current level.
            switch (ReturnIndex(level.ToUpper(), "DEBUG", "INFO", "WARN", "ERROR", "FATAL")) {
                case 0:
                    Level = SLogLevel.DEBUG;
                    break;
                case 1:
                    Level = SLogLevel.INFO;
                    break;
                case 2:
                    Level = SLogLevel.WARN;
                    break;
                case 3:
                    Level = SLogLevel.ERROR;
                    break;
                case 4:
                    Level = SLogLevel.FATAL;
                    break;
            }
        }

        /// <summary>
        /// Di retorna o índice do parâmetro.
        /// </summary>
        /// <param name="toIndex">Referência.</param>
        /// <param name="args">Parâmetros.</param>
        /// <returns>índice.</returns>
        private int ReturnIndex(String toIndex, params String[] args) {
			for(int i = 0, m = args.Length; i < m; i++) {
				if(toIndex.Equals(args[i])) {
					return i;
				}
			}
			return -1;
		}

        /// <summary>
        /// Método para gravar uma mensagem de DEBUG.
        /// </summary>
        /// <param name="message">Mensagem de debug.</param>
        public void Debug(String message) {
            // Debug is written only when the level is exactly DEBUG.
            if (Level == SLogLevel.DEBUG) {
                foreach (IAppender appender in _appenders) {
                    appender.Append(message);
                }
            }
        }

        /// <summary>
		/// Método para gravar uma mensagem de DEBUG.
		/// </summary>
		/// <param name="log">Informação do log.</param>
		public void Debug(SLogInfo log) {
            if (Level == SLogLevel.DEBUG) {
                foreach (IAppender appender in _appenders) {
                    appender.Append(log);
                }
            }
        }

        /// <summary>
        /// Método para gravar uma mensagem de nível de INFO.
        /// </summary>
        /// <param name="message">Mensagem de info.</param>
        public void Info(String message) {
            // Higher levels rely on the enum order DEBUG < INFO < WARN < ERROR < FATAL; a message
            // is written when the configured level is at or below its own.
            if (Level <= SLogLevel.INFO) {
                foreach (IAppender appender in _appenders) {
                    appender.Append(message);
                }
            }
        }

        /// <summary>
		/// Método para gravar uma mensagem de nível de INFO.
		/// </summary>
		/// <param name="log">Informação da mensagem do log.</param>
		public void Info(SLogInfo log) {
			if (Level <= SLogLevel.INFO) {
				foreach (IAppender appender in _appenders) {
					appender.Append(log);
				}
			}
		}

        /// <summary>
        /// Método para gravar uma mensagem de nível de WARN.
        /// </summary>
        /// <param name="message">Mensagem do log.</param>
        public void Warn(String message) {
            if (Level <= SLogLevel.WARN) {
                foreach (IAppender appender in _appenders) {
                    appender.Append(message);
                }
            }
        }
		/// <summary>
		/// Método para gravar uma mensagem de nível de WARN.
		/// </summary>
		/// <param name="log">Informação do log.</param>
		public void Warn(SLogInfo log) {
            if (Level <= SLogLevel.WARN) {
                foreach (IAppender appender in _appenders) {
                    appender.Append(log);
                }
            }
        }

        /// <summary>
        /// Método para gravar uma mensagem de nível de Error.
        /// </summary>
        /// <param name="message">Mensagem do log.</param>
        public void Error(String message) {
			if(Level <= SLogLevel.ERROR) {
				foreach(IAppender appender in _appenders) {
					appender.Append(message);
				}
			}
		}
		/// <summary>
		/// Método para gravar uma mensagem de nível de Error.
		/// </summary>
		/// <param name="log">Informação do log.</param>
		public void Error(SLogInfo log) {
			if(Level <= SLogLevel.ERROR) {
				foreach(IAppender appender in _appenders) {
					appender.Append(log);
				}
			}
		}

        /// <summary>
        /// Método para gravar uma mensagem de nível de Fatal.
        /// </summary>
        /// <param name="message">Mensagem do log.</param>
        public void Fatal(String message) {
			// FATAL is the highest enum value, so with the defined levels fatal messages are
			// always written.
			if(Level <= SLogLevel.FATAL) {
				foreach(IAppender appender in _appenders) {
					appender.Append(message);
				}
			}
		}
		/// <summary>
		/// Método para gravar uma mensagem de nível de Fatal.
		/// </summary>
		/// <param name="log">Informação do log.</param>
		public void Fatal(SLogInfo log) {
			if(Level <= SLogLevel.FATAL) {
				foreach(IAppender appender in _appenders) {
					appender.Append(log);
				}
			}
		}
	}
}
