using System;
using System.Collections.Generic;

namespace NetExpressUpdaterServerMessage.Utils
{
    public class Constantes
    {
        /// <summary>
        /// Portas de loopback do servidor de feedbacks, tentadas em ordem.
        /// </summary>
        public static readonly List<int> PortasServidorFeedback = new List<int> { 50161, 50162, 50163 };
    }
}
