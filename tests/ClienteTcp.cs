using System;
using System.Net.Sockets;
using NetExpressUpdaterUtil.Comm;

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
}
