using System;

namespace LorneDex.Logger.Appends {
    /// <summary>
    /// Interface das formas de append do log.
    /// </summary>
    public interface IAppender {
        /// <summary>
        /// Faz append do Log.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <returns>Informação se foi possível fazer append.</returns>
        bool Append(String log);

        /// <summary>
        /// Faz append da informação do log.
        /// </summary>
        /// <param name="log">Informação do log.</param>
        /// <returns>Informação se foi possível fazer append.</returns>
        bool Append(SLogInfo log);

        /// <summary>
        /// Renova o log.
        /// </summary>
        void Renew();
    }
}
