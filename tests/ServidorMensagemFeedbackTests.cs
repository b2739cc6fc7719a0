using System;
using System.Threading;
using NetExpressUpdaterServerMessage.Tcp;
using NetExpressUpdaterServerMessage.Utils;
using NetExpressUpdaterUtil.Comm.Data;
using Xunit;

namespace NetExpressUpdater.Tests
{
    public class ServidorMensagemFeedbackTests
    {
        [Fact]
        public void KeepAliveFeedbackRespostaEParada()
        {
            // The server is a process-wide singleton. The Parado handler is attached before Parar
            // so that it sees the event.
            ServidorMensagemFeedback servidor = ServidorMensagemFeedback.Instance;
            Boolean parado = false;
            servidor.Parado += delegate { parado = true; };
            servidor.Iniciar();
            // Startup finishes asynchronously, so the test polls IsIniciado for up to 100 × 50 ms
            // = 5 s.
            for (int i = 0; i < 100 && !servidor.IsIniciado; i++)
                Thread.Sleep(50);
            int porta = Constantes.PortasServidorFeedback[0];

            // Command 161 answers with a single OK byte and then closes the connection, which is
            // why the next read returns -1.
            using (ClienteTcp cliente = new ClienteTcp(porta, 161))
            {
                Assert.Equal(RespostaFeedback.OK, cliente.Stream.ReadByte());
                Assert.Equal(-1, cliente.Stream.ReadByte());
            }

            FeedbackObj progresso = new FeedbackObj(4101) { Tipo = FeedbackObj.TipoAcao.PROGRESS };
            progresso.Progresso.Mensagem = "Baixando";
            progresso.Progresso.Progresso = 40;
            // Command 162 sends no reply. The feedback is stored asynchronously, so the loop polls
            // until the status is no longer KEEP_ALIVE.
            new ClienteTcp(porta, 162).Enviar(progresso).Dispose();
            FeedbackObj status = null;
            for (int i = 0; i < 100 && (status == null || status.Tipo == FeedbackObj.TipoAcao.KEEP_ALIVE); i++, Thread.Sleep(50))
                status = servidor.GetStatusInstalacao(4101);
            Assert.Equal(FeedbackObj.TipoAcao.PROGRESS, status.Tipo);
            Assert.Equal("Baixando", status.Progresso.Mensagem);
            Assert.Equal(40, status.Progresso.Progresso);
            // An identity that never sent feedback reports KEEP_ALIVE.
            Assert.Equal(FeedbackObj.TipoAcao.KEEP_ALIVE, servidor.GetStatusInstalacao(4102).Tipo);

            // The answer is stored first. Command 164 with the 4-byte identity then returns it.
            servidor.SetMensagemResposta(new MensagemRespostaObj(4101) { ResultadoBotoes = MensagemObj.MensagemObjResult.IDYES });
            using (ClienteTcp cliente = new ClienteTcp(porta, 164))
            {
                cliente.Enviar(BitConverter.GetBytes(4101));
                MensagemRespostaObj resposta = (MensagemRespostaObj)cliente.Receber();
                Assert.Equal(4101, resposta.Identidade);
                Assert.Equal(MensagemObj.MensagemObjResult.IDYES, resposta.ResultadoBotoes);
            }

            // Parado is raised before Parar returns.
            servidor.Parar();
            Assert.True(parado);
            Assert.False(servidor.IsIniciado);
        }
    }
}
