using System;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using NetExpressUpdaterUtil.Comm.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetExpressUpdater.Tests
{
    /// <summary>
    /// PortaServico, PortaFeedback and Status come from ServidoresEmExecucao.
    /// </summary>
    public class ServicoSegurancaTests : ServidoresEmExecucao
    {
        private const String ChaveServico = @"SYSTEM\CurrentControlSet\services\scpbradserv";

        /// <summary>
        /// Command 171 is framed as a 4-byte length in machine byte order, followed by the JSON
        /// text. Identity travels as a string, and the reply is one byte.
        /// </summary>
        private static int Verificar(String caminho, int identity)
        {
            Byte[] json = Encoding.Default.GetBytes(new JObject { ["Caminho"] = caminho, ["Identity"] = identity.ToString() }.ToString());
            using (ClienteTcp cliente = new ClienteTcp(PortaServico, 171).Enviar(BitConverter.GetBytes(json.Length)).Enviar(json))
                return cliente.Stream.ReadByte();
        }

        [Fact]
        public void ServicoInstaladoViraAutomaticoERodaSemServicoArquivoSemAssinaturaERecusado()
        {
            String arquivo = Path.Combine(Path.GetTempPath(), "componente-" + Guid.NewGuid() + ".exe");
            File.WriteAllText(arquivo, "sem assinatura");

            // Start is set to 3 beforehand so that the change to 2 made by the check can be seen.
            using (RegistryKey chave = Registry.LocalMachine.CreateSubKey(ChaveServico))
                chave.SetValue("Start", 3, RegistryValueKind.DWord);
            Assert.Equal(1, Verificar(arquivo, 5101));
            using (RegistryKey chave = Registry.LocalMachine.OpenSubKey(ChaveServico))
                Assert.Equal(2, chave.GetValue("Start"));
            Assert.Equal(ServiceControllerStatus.Running, new ServiceController("scpbradserv").Status);

            // With the service key gone, the unsigned file gets 0. After 500 ms no feedback has
            // been recorded, so the status is still KEEP_ALIVE.
            Registry.LocalMachine.DeleteSubKeyTree(ChaveServico);
            Assert.Equal(0, Verificar(arquivo, 5102));
            Thread.Sleep(500);
            Assert.Equal(FeedbackObj.TipoAcao.KEEP_ALIVE, Status(5102).Tipo);
        }
    }
}
