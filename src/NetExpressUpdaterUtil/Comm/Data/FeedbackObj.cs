using System;

namespace NetExpressUpdaterUtil.Comm.Data
{
    /// <summary>
    /// Serializable, as are its nested types, because it crosses the socket as an object.
    /// </summary>
    [Serializable]
    public class FeedbackObj
    {
        /// <summary>
        /// Member order fixes the numeric values. KEEP_ALIVE is 0, the default for a new object,
        /// and reordering changes what peers decode.
        /// </summary>
        public enum TipoAcao
        {
            KEEP_ALIVE,
            PROGRESS,
            MESSAGE,
            RUN_PROGRAM,
            ERROR,
            SHUTDOWN,
            CLOSE
        }

        [Serializable]
        public class InfoProgresso
        {
            public String Mensagem { get; set; }

            public Int32 Progresso { get; set; }
        }

        [Serializable]
        public class InfoErro
        {
            public String Texto { get; set; }
        }

        /// <summary>
        /// Progresso and Erro always exist, so callers set their fields without null checks.
        /// </summary>
        public FeedbackObj(Int32 identity)
        {
            this.Identity = identity;
            this.Progresso = new InfoProgresso();
            this.Erro = new InfoErro();
        }

        public Int32 Identity { get; set; }

        public TipoAcao Tipo { get; set; }

        public InfoProgresso Progresso { get; set; }

        public InfoErro Erro { get; set; }
    }
}
