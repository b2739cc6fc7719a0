using System;

namespace NetExpressUpdaterUtil.Utils
{
    public class JConsoleOptions
    {
        /// <summary>
        /// Opções do console Java com a pasta de dados do usuário apontada para o AppData.
        /// </summary>
        public static String GetJConsoleOptions(String appDataPath)
        {
            return "-Duser.home=\"" + appDataPath + "\"";
        }
    }
}
