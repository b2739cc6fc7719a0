using System;

namespace NetExpressUpdaterUtil.Comm.Data
{
    /// <summary>
    /// Serializable because it travels as an object in opcodes 175 and 176.
    /// </summary>
    [Serializable]
    public class AtivacaoJavaEmbarcadoData
    {
        public String AppDataPath { get; set; }

        public String DadosNetExpressPath { get; set; }
    }
}
