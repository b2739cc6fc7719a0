namespace LorneDex.Logger {
    /// <summary>
    /// Categoria dos levels de logs que podem ser utilizados.
    /// </summary>
    public enum SLogLevel {
        /// <summary>
        /// Flag se está em debug.
        /// </summary>
        DEBUG,

        /// <summary>
        /// Flag se está em info.
        /// </summary>
        INFO,

        /// <summary>
        /// Flag se está em warn.
        /// </summary>
        WARN,

        /// <summary>
        /// Flag se está em Erro.
        /// </summary>
        ERROR,

        /// <summary>
        /// Flag se está em Fatal.
        /// </summary>
        FATAL,
    }
}
