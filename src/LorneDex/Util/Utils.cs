using System;
using System.IO;

/// <summary>
/// Classe auxiliar para funções estáticas como de domínios
/// </summary>
namespace LorneDex.Util {

    /// <summary>
    /// Classe que possui funções úteis e auxiliares em diversas situações.
    /// </summary>
    public class Utils {

        /// <summary>
        /// Método que insere data no final do nome do arquivo.
        /// Se o arquivo chamar "exemplo.txt" será feita a alteração para "exemplo20070225.txt"
        /// Para datas diferentes
        /// </summary>
        /// <param name="nomeArquivo">Nome do arquivo.</param>
        /// <returns>O novo nome do arquivo ou o próprio se não tiver sido alterado</returns>
        public static string ColocarDataNomeArquivo(String nomeArquivo) {
            // Everything after the last dot is treated as the extension; a name without a dot
            // has none.
            String[] tokens = nomeArquivo.Split('.');
            String extensao = tokens.Length > 1 ? "." + tokens[tokens.Length - 1] : "";

            String nomeNovo = tokens[0];
            // Rejoins the middle tokens so that only the last dot separates the date from the
            // extension, e.g. "a.b.log" becomes "a.b20240305.log".
            for (int i = 1; i < tokens.Length-1; i++) {
                nomeNovo = nomeNovo + "." + tokens[i];
            }

            DateTime dataAtual = DateTime.Now;
            int tokenAno = dataAtual.Year;
            int tokenMes = dataAtual.Month;
            int tokenDia = dataAtual.Day;
            nomeNovo += tokenAno;
            // Month and day are zero padded so the suffix always has eight digits, e.g. 2024, 3
            // and 5 give "20240305".
            if (tokenMes < 10) {
                nomeNovo = nomeNovo + "0" + tokenMes;
            }
            else {
                nomeNovo = nomeNovo + tokenMes;
            }

            if (tokenDia < 10) {
                nomeNovo = nomeNovo + "0" + tokenDia;
            }
            else {
                nomeNovo = nomeNovo + tokenDia;
            }

            nomeNovo = nomeNovo + extensao;
            // If the rename fails, for example because the dated file already exists, the caller
            // keeps using the original name.
            if (!AlterarNomeArquivo(nomeArquivo, nomeNovo)) {
                return nomeArquivo;
            }
            return nomeNovo;
        }
        
        /// <summary>
        /// Metodo que muda o nome do arquivo de acordo com sua extensão.
        /// </summary>
		public static bool AlterarNomeArquivo(string nomeArquivo, string novoNomeArquivo) {
			FileInfo fileInfo = new FileInfo(nomeArquivo);
			try {
				fileInfo.MoveTo(novoNomeArquivo);
				// After a successful move the source should be gone; any file still found under
				// the old name is deleted.
				fileInfo = new FileInfo(nomeArquivo);
				if (fileInfo.Exists) {
					fileInfo.Delete();
				}
			}
			catch (Exception e) {
				// Any failure in the move or delete is reported only as false.
				return false;
			}
			return true;
		}
        /// <summary>
        /// Metodo que altera o nome do arquivo se atingiu o limite máximo de tamanho.
        /// </summary>
		public static string AlterarNomeArquivoPeloLimiteTamanho(String nomeArquivo) {
			int numeroArquivo = 1;
			String nomeNovo = nomeArquivo;
			while(true) {
				FileInfo fileInfo = new FileInfo(nomeNovo);
				if (!fileInfo.Exists) {
					return nomeNovo;
				}
				// Files under 50,000,000 bytes are reused; larger ones make the loop try
				// "name_1.ext", "name_2.ext" and so on until one is free or small enough.
				if (fileInfo.Length < 50000000) { //50MB
					return nomeNovo;
				}
				// The suffix is always built from the original name, so each try replaces the
				// previous number instead of stacking it.
				String[] tokens = nomeArquivo.Split('.');
				String extensao = tokens.Length > 1 ? "." + tokens[tokens.Length - 1] : "";

				nomeNovo = tokens[0];
				for (int i = 1; i < tokens.Length-1; i++) {
					nomeNovo = nomeNovo + "." + tokens[i];
				}

				nomeNovo = nomeNovo + "_" + numeroArquivo + extensao;
				numeroArquivo ++;
			}
		}

		/// <summary>
		/// Método que pega a data atual do arquivo.
		/// </summary>
        /// <returns></returns>
        public static string GetDataAtualArquivo(string nomeArquivo) {
            DateTime now = System.DateTime.Now;
            int year = now.Year;
            int month = now.Month;
            int day = now.Day;

            // Returns the current date as yyyyMMdd; the file name argument does not affect the
            // result.
            String data = year + "";
            if (month < 10) {
                data = data + "0" + month;
            }
            else {
                data = data + month;
            }

            if (day < 10) {
                data = data + "0" + day;
            }
            else {
                data = data + day;
            }

            return data;
        }

        /// <summary>
        /// Verifica se o caminho já existe, se não cria os diretórios internos.
        /// </summary>
        /// <param name="path">Caminho.</param>
        public static void ValidarCaminho(string path) {
            // Creates missing parent directories first, recursing up to the root.
            if (!Directory.Exists(path)) {
                if (Directory.GetParent(path)!=null) {
                    ValidarCaminho(Directory.GetParent(path).FullName);
                }               
                Directory.CreateDirectory(path);
            }
        }
    }

}
