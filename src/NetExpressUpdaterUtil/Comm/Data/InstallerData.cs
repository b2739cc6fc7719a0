using System;

namespace NetExpressUpdaterUtil.Comm.Data
{
    [Serializable]
    public class InstallerData
    {
        public enum ProgramType
        {
            EXE,
            MSI,
            ZENLERIA_SIG_RECALL,
            /// <summary>
            /// Componente is an alias with the same underlying value as ZENLERIA_SIG_RECALL, so the
            /// two names compare equal.
            /// </summary>
            Componente = ZENLERIA_SIG_RECALL
        }

        public Int32 Identity { get; set; }

        public String Caminho { get; set; }

        public ProgramType Tipo { get; set; }

        public UpdateInfo UpdateInfo { get; set; }

        public Boolean HasFeedbackProgress { get; set; }

        public String Argumentos { get; set; }

        public Int32 TempoParaEsperar { get; set; }
    }
}
