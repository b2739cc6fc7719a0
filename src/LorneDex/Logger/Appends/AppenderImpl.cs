using System;

namespace LorneDex.Logger.Appends {
    /// <summary>
    /// Classe que implementa faz append dos logs.
    /// </summary>
    public abstract class AppenderImpl : IAppender {
        /// <summary>
        /// Faz append do Log.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <returns>Informação se foi possível fazer append.</returns>
        public abstract bool Append(String log);

        /// <summary>
        /// Renova o log.
        /// </summary>
        public abstract void Renew();
		
		/// <summary>
		/// Faz append do log.
		/// </summary>
		/// <param name="log">Log.</param>
		/// <returns>Boolean para informar se fez append.</returns>
		public bool Append(SLogInfo log) {
			String msg;
			// Builds a line like "(05/03/2024 14:07:09.042) - Sistema: [x] - ..."; empty or null
			// fields are left out.
			msg = "(" + GetString(log.Time) + ")";
			if (log.Sistema != null && log.Sistema.Length > 0 ) {
				msg = msg + " - Sistema: [" + log.Sistema + "]";
			}
			if (log.Classe != null && log.Classe.Length > 0) {
				msg = msg + " - Classe: [" + log.Classe + "]";
			}
			if (log.Funcao != null && log.Funcao.Length > 0) {
				msg = msg + " - Função: [" + log.Funcao + "]";
			}
			// -1 marks an unknown line number; the property is an int, so an unset value is 0 and
			// still gets printed.
			if (log.NumeroLinha != -1) {
				msg = msg + " - Linha: [" + log.NumeroLinha + "]";
			}
			if (log.Usuario != null && log.Usuario.Length > 0) {
				msg = msg + " - Usuario: [" + log.Usuario + "]";
			}
			if (log.SessionId != null && log.SessionId.Length > 0) {
				msg = msg + " - SessaoID: [" + log.SessionId + "]";
			}
			if (log.IP != null && log.IP.Length > 0) {
				msg = msg + " - IP: [" + log.IP + "]";
			}
			// Mensagem must not be null, or this throws.
			if (log.Mensagem.Length>0) {
				msg = msg + " - " + log.Mensagem;
			}
			if (log.Excecao != null) {
				// Exception details end with a newline, so the next entry starts on its own line.
				msg = msg + " - Exceção: " + log.Excecao.Message + " - StackTrace: ";
				
				msg = msg + log.Excecao.StackTrace;
				msg = msg + "\n";
			}
			return Append(msg);
		}

		/// <summary>
		/// Retorna texto do dateTime.
		/// </summary>
		/// <param name="dateTime">Data de hoje.</param>
		/// <returns>String formatada.</returns>
		private String GetString(DateTime dateTime) {
			return Completar(dateTime.Day) + "/" + Completar(dateTime.Month) + "/" + dateTime.Year + " " + Completar(dateTime.Hour) + ":" + Completar(dateTime.Minute) + ":" + Completar(dateTime.Second) + "." + CompletarMilissegundo(dateTime.Millisecond);
		}

		/// <summary>
		/// Complemento de número, coloca 0 na frente do número se for menor que 10.
		/// </summary>
		/// <param name="num">Número.</param>
		/// <returns>Número formatado.</returns>
		private String Completar(int num) {
			if (num < 10) {
				return "0" + num;
			}
			return num + "";
		}

		/// <summary>
		/// Similar ao completar, complementa o milisegundo para formatar string da data.
		/// </summary>
		/// <param name="num">Número.</param>
		/// <returns>Número formatado.</returns>
		private String CompletarMilissegundo(int num) {
			// Pads milliseconds to three digits, e.g. 7 gives "007" and 42 gives "042".
			if (num < 10) {
				return "00" + num;
			}
			else if (num < 100) {
				return "0" + num;
			}
			return num + "";
		}
	}
}
