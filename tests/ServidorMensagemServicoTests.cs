using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Embedded;
using Microsoft.Win32;
using NetExpressUpdaterServerMessage.Tcp;
using NetExpressUpdaterUtil.Comm.Data;
using NetExpressUpdaterUtil.Utils;
using Xunit;

namespace NetExpressUpdater.Tests
{
    public class ServidorMensagemServicoTests : ServidoresEmExecucao
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own temporary folder.
        /// </summary>
        private readonly String _pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "servico-" + Guid.NewGuid())).FullName;

        /// <summary>
        /// This polls for up to 200 × 50 ms = 10 s. It returns the last status even when the wanted
        /// type never arrived, so callers still assert on it.
        /// </summary>
        private static FeedbackObj EsperarStatus(int identity, FeedbackObj.TipoAcao tipo)
        {
            FeedbackObj status = null;
            for (int i = 0; i < 200 && (status == null || status.Tipo != tipo); i++, Thread.Sleep(50))
                status = Status(identity);
            return status;
        }

        [Fact]
        public void StatusTrazOFeedbackDoInstalador()
        {
            FeedbackObj progresso = new FeedbackObj(5201) { Tipo = FeedbackObj.TipoAcao.PROGRESS };
            progresso.Progresso.Mensagem = "Copiando arquivos";
            // The feedback goes to the feedback port but is read through the service's Status, so
            // it covers the relay between the two servers.
            new ClienteTcp(PortaFeedback, 162).Enviar(progresso).Dispose();

            Assert.Equal("Copiando arquivos", EsperarStatus(5201, FeedbackObj.TipoAcao.PROGRESS).Progresso.Mensagem);
        }

        [Fact]
        public void RespostaAMensagemChegaAoServidorDeFeedback()
        {
            new ClienteTcp(PortaServico, 174).Enviar(new MensagemRespostaObj(5202) { ResultadoBotoes = MensagemObj.MensagemObjResult.IDNO }).Dispose();

            MensagemRespostaObj resposta = null;
            // The answer reaches the feedback server asynchronously. IDNONE means it has not
            // arrived yet.
            for (int i = 0; i < 100 && (resposta == null || resposta.ResultadoBotoes == MensagemObj.MensagemObjResult.IDNONE); i++, Thread.Sleep(50))
                using (ClienteTcp cliente = new ClienteTcp(PortaFeedback, 164).Enviar(BitConverter.GetBytes(5202)))
                    resposta = (MensagemRespostaObj)cliente.Receber();
            Assert.Equal(MensagemObj.MensagemObjResult.IDNO, resposta.ResultadoBotoes);
        }

        [Fact]
        public void InstaladorAssinadoPorOutraChaveOuSemCaminhoTerminaEmErro()
        {
            // The package is signed with the test's own key, not the vendor's, so it must be
            // rejected as invalid.
            String pacote = SigVerifierTests.CriarArquivoAssinado(_pasta, "atualizacao.exe.sig", new Byte[] { 77, 90, 144, 0 });
            new ClienteTcp(PortaServico, 172).Enviar(new InstallerData { Identity = 5203, Caminho = pacote, Tipo = InstallerData.ProgramType.EXE }).Dispose();

            FeedbackObj erro = EsperarStatus(5203, FeedbackObj.TipoAcao.ERROR);
            Assert.Equal(FeedbackObj.TipoAcao.ERROR, erro.Tipo);
            Assert.Equal("Pacote de atualização inválido", erro.Erro.Texto);

            // Leaving out Caminho produces a different error text from a bad signature.
            new ClienteTcp(PortaServico, 172).Enviar(new InstallerData { Identity = 5204, Tipo = InstallerData.ProgramType.EXE }).Dispose();
            Assert.Equal("Erro na execução do instalador", EsperarStatus(5204, FeedbackObj.TipoAcao.ERROR).Erro.Texto);
        }

        [Fact]
        public void JavaEmbarcadoLigaEDesliga()
        {
            // Os nomes das chaves e do arquivo de política são os ids que o stand-in de ResourceStrings devolve.
            String wow = ResourceStrings.ReadString(Environment.Is64BitOperatingSystem ? 3885 : 1141);
            String java = wow + ResourceStrings.ReadString(7932);
            String fornecedor = wow + ResourceStrings.ReadString(14862);
            String plugins = wow + ResourceStrings.ReadString(3928);
            // The plugin name carries the prefix, so activation is expected to move it under the
            // vendor key.
            String plugin = ResourceStrings.ReadString(3955) + "jre";
            Registry.LocalMachine.CreateSubKey(java + @"\1.8").SetValue("JavaHome", "/opt/jre");
            Registry.LocalMachine.CreateSubKey(plugins + @"\" + plugin).Close();
            Registry.LocalMachine.CreateSubKey(wow + ResourceStrings.ReadString(14790)).Close();
            AtivacaoJavaEmbarcadoData data = new AtivacaoJavaEmbarcadoData { AppDataPath = _pasta + "/AppData/", DadosNetExpressPath = _pasta + "/Dados" };
            Directory.CreateDirectory(data.DadosNetExpressPath);
            // The policy file name is a relative path, so it resolves against this folder. Its
            // "original" content must be back after deactivation.
            Environment.CurrentDirectory = _pasta;
            File.WriteAllText(ResourceStrings.ReadString(12598), "original");

            // Activation is sent twice, and both attempts must answer 1.
            for (int i = 0; i < 2; i++)
                using (ClienteTcp cliente = new ClienteTcp(PortaServico, 175).Enviar(data))
                    Assert.Equal(1, cliente.Stream.ReadByte());
            Assert.True(RegistryUtilities.Instance.IsChavesVersaoJavaEmbarcado());
            Assert.Empty(Registry.LocalMachine.OpenSubKey(java).GetSubKeyNames());
            // Versions are saved under the vendor key's 9374 child, and prefixed plugins under its
            // 3928 child.
            Assert.Equal("/opt/jre", Registry.LocalMachine.OpenSubKey(fornecedor + @"\" + ResourceStrings.ReadString(9374) + @"\1.8").GetValue("JavaHome"));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(fornecedor + @"\" + ResourceStrings.ReadString(3928) + @"\" + plugin));

            using (ClienteTcp cliente = new ClienteTcp(PortaServico, 176).Enviar(data))
                Assert.Equal(1, cliente.Stream.ReadByte());
            Assert.False(RegistryUtilities.Instance.IsChavesVersaoJavaEmbarcado());
            Assert.Contains(plugin, Registry.LocalMachine.OpenSubKey(plugins).GetSubKeyNames());
            Assert.Equal("original", File.ReadAllText(ResourceStrings.ReadString(12598)));
        }

        [Fact]
        public void PararLiberaAPortaEDisparaParado()
        {
            Boolean parado = false;
            ServidorMensagemServico.Instance.Parado += delegate { parado = true; };

            // Stopping the shared service server affects every later test that talks to
            // PortaServico.
            ServidorMensagemServico.Instance.Parar();

            Assert.True(parado);
            Assert.False(ServidorMensagemServico.Instance.IsIniciado);
            TcpListener listener = new TcpListener(System.Net.IPAddress.Loopback, PortaServico);
            // Start throws a SocketException if the server still holds the port.
            listener.Start();
            listener.Stop();
        }
    }
}
