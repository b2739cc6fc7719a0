/*
 * Checks a client request that a particular Windows service is installed and running, and
 * otherwise launches an installer for it. Verificar reads a length-prefixed JSON message from the
 * stream and then looks the service up. If the service exists, its registry startup type is
 * switched to automatic through WMI when needed, and then the service is started. If it is
 * missing, the installer path from the message must exist and pass AuthenticodeTools trust and
 * publisher checks. It is then stored in instalador and handed to ServidorMensagemFeedback on a
 * new thread; one shared instance is reached through Instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorneDex.Logger;
using NetExpressUpdaterUtil.Comm.Data;
using NetExpressUpdaterUtil.Log;
using NetExpressUpdaterUtil.Utils;
using NetExpressUpdaterServerMessage.Utils;

namespace NetExpressUpdaterServerMessage.Tcp
{
    class ServicoSeguranca
    {
        #region Atributos e Propriedades
        /// <summary>
        /// Used in three ways: matched against ServiceController names, put into the WMI object
        /// path, and used as the key name under the services registry branch.
        /// </summary>
        private String serviceName = "scpbradserv";

        /// <summary>
        /// Created on first access of Instance and reused afterwards.
        /// </summary>
        private static ServicoSeguranca _instance;

        /// <summary>
        /// Set by Verificar just before the installer thread starts, and read by ExecutarInstalador
        /// on that thread.
        /// </summary>
        private InstallerData instalador;
        
        /// <summary>
        /// Follows the numeric Start values 0 to 4 that Windows stores for a service; UNKNOWN
        /// covers any other value and any failed read.
        /// </summary>
        private enum StartupType
        {
            BOOT,
            SYSTEM,
            AUTOMATIC,
            MANUAL,
            DISABLED,
            UNKNOWN
        }

        public static ServicoSeguranca Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ServicoSeguranca();
                }

                return _instance;
            }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Returns true only when the service exists and IniciarServico succeeds. A missing service
        /// gives false even when an installer is launched, because installation goes on in another
        /// thread.
        /// </summary>
        public Boolean Verificar(Stream clientStream)
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            log.Funcao = "Verificar";
            log.Log("Verificando a situação do serviço.", SLogLevel.INFO);

            // The message is a 4-byte length in this machine's byte order, followed by that many
            // bytes of JSON. For example, bytes 10 00 00 00 on a little-endian host give len 16.
            byte[] lenMsg = new byte[4];
            clientStream.Read(lenMsg, 0, 4);
            int len = BitConverter.ToInt32(lenMsg, 0);

            byte[] buff = new byte[len];
            int lido = 0;
            // Read may return fewer bytes than asked, so the loop keeps reading until len bytes
            // are in. A count of zero or less means the stream ended, and the buffer stays partly
            // filled.
            while (lido < len)
            {
                int n = clientStream.Read(buff, lido, len - lido);
                if (n <= 0)
                    break;
                lido += n;
            }
            // Decoded with Encoding.Default, so the sender must use this host's default encoding.
            String json = System.Text.Encoding.Default.GetString(buff);
            JObject obj = JObject.Parse(json);

            if (this.IsExists())
            {
                // An UNKNOWN result also reaches this branch, so a failed registry read still
                // tries to set the start mode.
                if (this.GetStartupType() != StartupType.AUTOMATIC)
                {
                    ManagementPath path = new ManagementPath("Win32_Service.Name='" + this.serviceName + "'");
                    ManagementObject service = new ManagementObject(path);

                    // Win32_Service.ChangeStartMode sets the start type to automatic; its return
                    // code is not checked.
                    service.InvokeMethod("ChangeStartMode", new object[] { "Automatic" });
                }

                return this.IniciarServico();
            }
            else
            {
                // A missing Caminho yields null, and File.Exists returns false for null, so
                // nothing is installed.
                String caminho = (String)obj["Caminho"];
                if (File.Exists(caminho) && this.IsSigned(caminho))
                {
                    InstallerData data = new InstallerData();
                    // Identity must be a numeric string; Int32.Parse throws if it is absent or not
                    // a number.
                    data.Identity = Int32.Parse((String)obj["Identity"]);
                    data.Caminho = caminho;
                    data.Tipo = InstallerData.ProgramType.Componente;

                    this.instalador = data;

                    log.Log("Iniciando a thread de execução dos instaladores.", SLogLevel.DEBUG);
                    // Verificar does not wait for the installation.
                    Thread thread = new Thread(new ThreadStart(this.ExecutarInstalador));
                    thread.Start();
                }
            }

            return false;
        }

        /// <summary>
        /// Both the trust check and the publisher check must pass. The checks run while an
        /// ImpersonateProcessObj is alive, and any exception from them leaves the result false.
        /// </summary>
        private Boolean IsSigned(String caminho)
        {
            Boolean ret = false;

            using (ImpersonateProcessObj imp = new ImpersonateProcessObj())
            {

                try
                {
                    ret = AuthenticodeTools.IsTrusted(caminho) && AuthenticodeTools.IsEditor(caminho, Constantes.EditorComponenteSeguranca);
                }
                catch (Exception)
                { }

            }

            return ret;
        }

        /// <summary>
        /// The names are compared with ordinal ==, so a name that differs only in letter case
        /// counts as missing.
        /// </summary>
        private Boolean IsExists()
        {
            return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == this.serviceName) != null;
        }

        private Boolean IniciarServico()
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this) { Funcao = "IniciarServico" };
            log.Log("Iniciando o processo de comunicação.", SLogLevel.INFO);

            try
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    // Only a Stopped service is started; other states such as Paused are left
                    // alone and still count as success.
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        log.Log("O serviço está parado... tentando iniciar o serviço.", SLogLevel.DEBUG);
                        sc.Start();
                        // If the service is not Running within 30 seconds, WaitForStatus throws,
                        // and the catch below returns false.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Log("Erro ao iniciar o serviço.", SLogLevel.FATAL, ex);
                return false;
            }
            return true;
        }

        private StartupType GetStartupType()
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this) { Funcao = "GetStartupType" };
            log.Log("Buscando o status do serviço do Componente de Segurança.", SLogLevel.INFO);

            StartupType status = StartupType.UNKNOWN;
            try
            {
                log.Log("Acessando a chave do registro.", SLogLevel.DEBUG);
                // OpenSubKey returns null when the key is absent, and the cast throws when Start
                // is missing or not a DWORD; both cases end in the generic catch, which returns
                // UNKNOWN.
                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + this.serviceName);

                log.Log("Verificando a configuração.", SLogLevel.DEBUG);
                Int32 value = (Int32)subKey.GetValue("Start");
                subKey.Close();
                // For example, Start = 2 maps to AUTOMATIC, while Start = 3 maps to MANUAL, which
                // makes Verificar change the mode.
                switch (value)
                {
                    case 0x00: log.Log("Valor da chave: BOOT", SLogLevel.DEBUG);
                        status = StartupType.BOOT;
                        break;
                    case 0x01: log.Log("Valor da chave: SYSTEM", SLogLevel.DEBUG);
                        status = StartupType.SYSTEM;
                        break;
                    case 0x02: log.Log("Valor da chave: AUTOMATIC", SLogLevel.DEBUG);
                        status = StartupType.AUTOMATIC;
                        break;
                    case 0x03: log.Log("Valor da chave: MANUAL", SLogLevel.DEBUG);
                        status = StartupType.MANUAL;
                        break;
                    case 0x04: log.Log("Valor da chave: DISABLED", SLogLevel.DEBUG);
                        status = StartupType.DISABLED;
                        break;
                    default: log.Log("Valor da chave: UNKNOWN", SLogLevel.DEBUG);
                        status = StartupType.UNKNOWN;
                        break;
                }

                return status;
            }
            catch (System.Security.SecurityException ex)
            {
                log.Log("Valor da chave: UNKNOWN", SLogLevel.FATAL, ex);
                return StartupType.UNKNOWN;
            }
            catch (Exception ex)
            {
                log.Log("Valor da chave: UNKNOWN", SLogLevel.FATAL, ex);
                return StartupType.UNKNOWN;
            }
        }
        #endregion

        /// <summary>
        /// Runs on the thread started by Verificar and uses the instalador that was set just before
        /// that thread started.
        /// </summary>
        private void ExecutarInstalador()
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this) { Funcao = "ExecutarInstalador" };
            log.Log("Executando a instalação.", SLogLevel.INFO);
            log.Log("Chamando a execução do instalador \"" + this.instalador.Caminho + "\".", SLogLevel.DEBUG);
            ServidorMensagemFeedback.Instance.ExecutarInstalador(this.instalador);
        }
    }
}
