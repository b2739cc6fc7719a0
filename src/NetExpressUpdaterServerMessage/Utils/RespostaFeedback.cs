using System;

namespace NetExpressUpdaterServerMessage.Utils
{
    public class RespostaFeedback
    {
        /// <summary>
        /// Resposta a um keep alive.
        /// </summary>
        public const Byte OK = 1;
    }
}
