using System;
using System.IO;
using System.Text;
using LorneDex.Logger.Log;
using LorneDex.Util;		

/// <summary>
/// Classe que implementa fazendo append do log, baseado no arquivo de configuração.
/// </summary>
namespace LorneDex.Logger.Appends {
    /// <summary>
    /// Classe de append de log de arquivo, cada abertura de arquivo é refeita.
    /// </summary>
    public class FileAppender : AppenderImpl {
        /// <summary>
        /// Nome do arquivo onde é gravado o log.
        /// </summary>
        String nomeArquivo;

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="nomeArquivo">Nome do arquivo que deve receber os logs.</param>
        public FileAppender(String nomeArquivo) {
            this.nomeArquivo = AnalisarArquivo(nomeArquivo);
        }
        /// <summary>
        /// Método que dá append no arquivo, abrindo-o a cada linha.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <returns>Se fez append.</returns>
        public override bool Append(String log) {
            using (StreamWriter saida = new StreamWriter(nomeArquivo, true, Encoding.Default)) {
                saida.WriteLine(log);
            }
            return true;
        }
        /// <summary>
        /// Método que analisa o arquivo, de acordo com a configuração.
        /// </summary>
        /// <param name="nomeArquivo">Nome do arquivo.</param>
        /// <returns>Nome do arquivo.</returns>
        private String AnalisarArquivo(String nomeArquivo)
		{
			nomeArquivo = Utils.ColocarDataNomeArquivo(nomeArquivo);
			nomeArquivo = Utils.AlterarNomeArquivoPeloLimiteTamanho(nomeArquivo);
			FileInfo arquivo = new FileInfo(nomeArquivo);
			if (arquivo.Exists) {
				if (arquivo.LastWriteTime.Year != DateTime.Now.Year) {
					nomeArquivo = Utils.ColocarDataNomeArquivo(nomeArquivo);
				}
				else if (arquivo.LastWriteTime.Month != DateTime.Now.Month) {
					nomeArquivo = Utils.ColocarDataNomeArquivo(nomeArquivo);
				}
				else if (arquivo.LastWriteTime.Day != DateTime.Now.Day) {
					nomeArquivo = Utils.ColocarDataNomeArquivo(nomeArquivo);
				}
			}
			return nomeArquivo;
		}
        /// <summary>
        /// Refaz o appender.
        /// </summary>
        public override void Renew() {
        }
    }
}
