using System;

namespace NetExpressUpdaterUtil.Comm.Data
{
    [Serializable]
    public class MensagemRespostaObj
    {
        /// <summary>
        /// Declaring this constructor removes the parameterless one, so Identidade is always
        /// supplied.
        /// </summary>
        public MensagemRespostaObj(Int32 identidade)
        {
            this.Identidade = identidade;
        }

        public Int32 Identidade { get; set; }

        public MensagemObj.MensagemObjResult ResultadoBotoes { get; set; }
    }
}
