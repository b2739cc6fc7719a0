using System;
using System.Collections.Generic;

namespace NetExpressUpdaterServerMessage.Utils
{
    public class Constantes
    {
        /// <summary>
        /// Portas de loopback do servidor de requisições do serviço, tentadas em ordem.
        /// </summary>
        public static readonly List<int> PortasServidor = new List<int> { 50171, 50172, 50173 };

        /// <summary>
        /// Portas de loopback do servidor de feedbacks, tentadas em ordem.
        /// </summary>
        public static readonly List<int> PortasServidorFeedback = new List<int> { 50161, 50162, 50163 };

        /// <summary>
        /// Organização (O=) do certificado que assina o instalador do Componente de Segurança.
        /// </summary>
        public const String EditorComponenteSeguranca = "Zenleria";
    }
}
