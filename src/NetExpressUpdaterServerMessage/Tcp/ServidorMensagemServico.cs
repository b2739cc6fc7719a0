using System;
using System.Net.Sockets;
using System.Threading;
using LorneDex.Logger;
using NetExpressUpdaterServerMessage.Utils;
using NetExpressUpdaterUtil.Comm;
using NetExpressUpdaterUtil.Comm.Data;
using NetExpressUpdaterUtil.Log;
using NetExpressUpdaterUtil.Utils;

namespace NetExpressUpdaterServerMessage.Tcp
{
    /// <summary>
    /// Servidor de requisições do serviço: um opcode por cliente aceito.
    /// </summary>
    public class ServidorMensagemServico : ServidorMensagem
    {
        private static ServidorMensagemServico _instance = null;

        private ServidorMensagemServico() : base(Constantes.PortasServidor)
        {
        }

        public static ServidorMensagemServico Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ServidorMensagemServico();

                return _instance;
            }
        }

        /// <summary>
        /// Same one-request-per-connection loop as the feedback server. Only opcode 179 ends it,
        /// and logged exceptions keep it running.
        /// </summary>
        protected override void Escutar()
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            log.Funcao = "Escutar";
            log.Log("Iniciando a recepção de requisições.", SLogLevel.INFO);

            Boolean isIniciado = true;

            log.Log("Disparando o evento de início do módulo.", SLogLevel.DEBUG);
            this.OnIniciado(EventArgs.Empty);

            while (isIniciado)
            {
                try
                {
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();

                        int opcode = stream.ReadByte();

                        switch (opcode)
                        {
                            case 171:
                                log.Log("Requisição de verificação do Componente de Segurança.", SLogLevel.DEBUG);
                                // Answers with a single byte converted from Verificar's result.
                                stream.WriteByte(Convert.ToByte(ServicoSeguranca.Instance.Verificar(stream)));
                                break;
                            case 172:
                                {
                                    log.Log("Requisição de execução de instalador.", SLogLevel.DEBUG);
                                    InstallerData iData = (InstallerData)Util.ReceberObjeto(stream);
                                    // The installer runs on its own thread so this loop keeps
                                    // serving status polls (173) meanwhile. No reply is written.
                                    new Thread(() => ServidorMensagemFeedback.Instance.ExecutarInstalador(iData)).Start();
                                }
                                break;
                            case 173:
                                {
                                    log.Log("Requisição de status da instalação.", SLogLevel.DEBUG);
                                    Byte[] arrayByteStream = new Byte[4];
                                    // 4-byte identity in BitConverter order, as in opcode 164 of
                                    // the feedback server.
                                    stream.Read(arrayByteStream, 0, 4);
                                    Int32 identity = BitConverter.ToInt32(arrayByteStream, 0);
                                    log.Log("Identidade: " + identity + ".", SLogLevel.DEBUG);
                                    Util.EnviarObjeto(stream, ServidorMensagemFeedback.Instance.GetStatusInstalacao(identity));
                                }
                                break;
                            case 174:
                                log.Log("Requisição de resposta a uma mensagem.", SLogLevel.DEBUG);
                                // No reply is written. The reply is queued and later read through
                                // opcode 164 of the feedback server.
                                ServidorMensagemFeedback.Instance.SetMensagemResposta((MensagemRespostaObj)Util.ReceberObjeto(stream));
                                break;
                            case 175:
                                log.Log("Requisição de ativação do Java embarcado.", SLogLevel.DEBUG);
                                // One result byte is written back. Opcode 176 takes the same data
                                // type to restore.
                                stream.WriteByte(Convert.ToByte(RegistryUtilities.Instance.ProcessarInformacoes((AtivacaoJavaEmbarcadoData)Util.ReceberObjeto(stream))));
                                break;
                            case 176:
                                log.Log("Requisição de desativação do Java embarcado.", SLogLevel.DEBUG);
                                stream.WriteByte(Convert.ToByte(RegistryUtilities.Instance.RestaurarInformacoes((AtivacaoJavaEmbarcadoData)Util.ReceberObjeto(stream))));
                                break;
                            case 179:
                                log.Log("Encerrando a recepção de requisições.", SLogLevel.DEBUG);
                                isIniciado = false;
                                break;
                            default:
                                log.Log("Requisição não reconhecida.", SLogLevel.DEBUG);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Log("Erro na recepção de requisições", SLogLevel.FATAL, ex);
                }
            }

            log.Log("Liberando a porta.", SLogLevel.DEBUG);
            this._listener.Stop();

            log.Log("Disparando o evento de encerramento do módulo.", SLogLevel.DEBUG);
            this.OnParado(EventArgs.Empty);
        }

        /// <summary>
        /// Connects to itself and writes 179 to release the blocked AcceptTcpClient, then waits for
        /// the listener thread. Exceptions are swallowed.
        /// </summary>
        public override void Parar()
        {
            lock (this)
            {
                try
                {
                    if (this.PortaServidor > 0)
                    {
                        TcpClient client = new TcpClient();
                        client.Connect("127.0.0.1", this.PortaServidor);
                        client.GetStream().WriteByte(179);
                        client.Close();

                        this._threadEscuta.Join();
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
