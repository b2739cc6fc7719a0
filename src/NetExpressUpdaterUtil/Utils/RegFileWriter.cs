using System;
using System.Collections.Generic;
using System.IO;

namespace NetExpressUpdaterUtil.Utils
{
    /// <summary>
    /// Monta um arquivo de registro linha a linha, na ordem das chamadas.
    /// </summary>
    public class RegFileWriter
    {
        private List<String> _linhas = new List<String>();

        public void AddLine(String linha)
        {
            _linhas.Add(linha);
        }

        public void AddKey(String chave)
        {
            _linhas.Add("[" + chave + "]");
        }

        public void AddValue(String nome, String valor)
        {
            _linhas.Add("\"" + nome + "\"=\"" + valor + "\"");
        }

        public void Save(String caminho)
        {
            File.WriteAllLines(caminho, _linhas);
        }
    }
}
