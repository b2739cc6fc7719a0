using System;

namespace NetExpressUpdaterUtil.Comm.Data
{
    [Serializable]
    public class MensagemObj
    {
        /// <summary>
        /// Botão escolhido na caixa de mensagem, com os valores de resposta do Windows.
        /// </summary>
        public enum MensagemObjResult
        {
            IDNONE = 0,
            IDOK = 1,
            IDCANCEL = 2,
            IDABORT = 3,
            IDRETRY = 4,
            IDIGNORE = 5,
            IDYES = 6,
            IDNO = 7
        }
    }
}
