using System;
using System.Net.Sockets;
using System.Threading;
using NetExpressUpdaterServerMessage.Tcp;
using NetExpressUpdaterServerMessage.Utils;
using NetExpressUpdaterUtil.Comm;
using NetExpressUpdaterUtil.Comm.Data;

namespace NetExpressUpdater.Tests
{
    /// <summary>
    /// Cliente de loopback dos testes: envia um opcode e, se houver, um objeto no formato de Util.
    /// </summary>
    internal class ClienteTcp : IDisposable
    {
        private readonly TcpClient _client;

        public NetworkStream Stream { get; private set; }

        public ClienteTcp(int porta, int opcode)
        {
            _client = new TcpClient("127.0.0.1", porta);
            _client.ReceiveTimeout = 60000;
            Stream = _client.GetStream();
            Stream.WriteByte((Byte)opcode);
        }

        public ClienteTcp Enviar(Object obj)
        {
            Util.EnviarObjeto(Stream, obj);
            return this;
        }

        public ClienteTcp Enviar(Byte[] bytes)
        {
            Stream.Write(bytes, 0, bytes.Length);
            return this;
        }

        public Object Receber()
        {
            return Util.ReceberObjeto(Stream);
        }

        public void Dispose()
        {
            _client.Close();
        }
    }

    /// <summary>
    /// Sobe o servidor de requisições e o de feedbacks em cada teste e os para no fim.
    /// </summary>
    public abstract class ServidoresEmExecucao : IDisposable
    {
        protected static readonly int PortaServico = Constantes.PortasServidor[0];
        protected static readonly int PortaFeedback = Constantes.PortasServidorFeedback[0];

        protected ServidoresEmExecucao()
        {
            ServidorMensagemServico.Instance.Iniciar();
            ServidorMensagemFeedback.Instance.Iniciar();
            for (int i = 0; i < 100 && !(ServidorMensagemServico.Instance.IsIniciado && ServidorMensagemFeedback.Instance.IsIniciado); i++)
                Thread.Sleep(50);
        }

        internal static FeedbackObj Status(int identity)
        {
            using (ClienteTcp cliente = new ClienteTcp(PortaServico, 173).Enviar(BitConverter.GetBytes(identity)))
                return (FeedbackObj)cliente.Receber();
        }

        public void Dispose()
        {
            ServidorMensagemServico.Instance.Parar();
            ServidorMensagemFeedback.Instance.Parar();
        }
    }
}
