using System;
using System.IO;
using System.Threading;
using LorneDex.Util;
using LorneDex.Logger;
using LorneDex.Logger.Appends;
using LorneDex.Logger.Log;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetExpressUpdater.Tests
{
    public class LorneDexTests
    {
        private readonly String _pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lornedex-" + Guid.NewGuid())).FullName;

        private SLogger NovoLogger(String arquivo, SLogLevel nivel)
        {
            SLogger logger = new SLogger(new FileAppenderQueue(SLogQueueGravador.Instance, arquivo));
            logger.Level = nivel;
            return logger;
        }

        internal static String EsperarConteudo(String arquivo, String esperado)
        {
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(arquivo))
                {
                    String texto = File.ReadAllText(arquivo);
                    if (texto.Contains(esperado))
                        return texto;
                }
                Thread.Sleep(200);
            }
            return File.Exists(arquivo) ? File.ReadAllText(arquivo) : "";
        }

        private class AppenderDeNiveis : IAppender
        {
            public String Niveis = "";
            public bool Append(String log) { return true; }
            public bool Append(SLogInfo log) { Niveis += log.GetLevelString() + " "; return true; }
            public void Renew() { }
        }

        private class Processo : ThreadProcesso
        {
            public Processo() { timeWait = 10; }
            protected override void Processar() { }
        }

        private class Fila : SLogQueue
        {
        }

        private class Gravador : SLogQueueGravador
        {
            public Gravador(String arquivo, long maxSizeLogMB) : base(new Fila())
            {
                NomeArquivoLog = arquivo;
                MaxSizeLogMB = maxSizeLogMB;
            }

            public void Passar() { Processar(); }
        }

        [Fact]
        public void GravaNoArquivoSoAsLinhasNoNivelOuAcima()
        {
            String arquivo = Path.Combine(_pasta, "app.log");
            SLogger logger = NovoLogger(arquivo, SLogLevel.WARN);
            SLogInfo log = new SLogInfo(logger, this) { Funcao = "Teste" };

            log.Log("linha-info", SLogLevel.INFO);
            log.Log("linha-warn", SLogLevel.WARN);
            log.Log("linha-fatal", SLogLevel.FATAL);

            String texto = EsperarConteudo(arquivo, "linha-fatal");
            Assert.Contains("Classe: [LorneDexTests] - Função: [Teste]", texto);
            Assert.Contains("linha-warn", texto);
            Assert.DoesNotContain("linha-info", texto);
        }

        [Fact]
        public void FileAppenderGravaNoProprioArquivoComONivelDeCadaMensagem()
        {
            String arquivo = Path.Combine(_pasta, "direto.log");
            AppenderDeNiveis niveis = new AppenderDeNiveis();
            SLogger logger = new SLogger(new FileAppender(arquivo)) { Level = SLogLevel.DEBUG };
            logger.AddAppender(niveis);

            new SLogInfo(logger, this).Log("linha-direta", SLogLevel.ERROR);

            Assert.Contains("linha-direta", File.ReadAllText(arquivo));
            Assert.Equal("ERROR ", niveis.Niveis);
        }

        [Fact]
        public void StopEncerraAThreadMesmoPausada()
        {
            Processo processo = new Processo();
            processo.Start();
            Thread.Sleep(100);
            processo.Pause();
            Thread.Sleep(100);
            processo.Stop();
            for (int i = 0; i < 100 && processo.IsRunning; i++)
                Thread.Sleep(50);
            Boolean rodando = processo.IsRunning;
            processo.Play();
            Assert.False(rodando);
        }

        [Fact]
        public void LimiteTotalApagaOsLogsMaisAntigosAteCaberNele()
        {
            String[] nomes = { "app20250101.log", "app20250102.log", "app20250103_1.log", "app.log" };
            for (int i = 0; i < nomes.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(_pasta, nomes[i]), new Byte[1024 * 1024]);
                File.SetLastWriteTime(Path.Combine(_pasta, nomes[i]), DateTime.Now.AddSeconds(i - nomes.Length));
            }

            new Gravador(Path.Combine(_pasta, "app.log"), 2).Passar();

            Assert.Equal(2, Directory.GetFiles(_pasta).Length);
            Assert.True(File.Exists(Path.Combine(_pasta, "app20250103_1.log")));
            Assert.True(File.Exists(Path.Combine(_pasta, "app.log")));
        }

        [Fact]
        public void ExcecaoFicaSoNaLinhaEmQueFoiGravada()
        {
            String arquivo = Path.Combine(_pasta, "app.log");
            SLogInfo log = new SLogInfo(NovoLogger(arquivo, SLogLevel.DEBUG), this);

            log.Log("linha-com-erro", SLogLevel.ERROR, new InvalidOperationException("erro-antigo"));
            log.Log("linha-seguinte", SLogLevel.INFO);

            String[] linhas = EsperarConteudo(arquivo, "linha-seguinte").Split('\n');
            Assert.Contains(linhas, l => l.Contains("linha-com-erro") && l.Contains("Exceção: erro-antigo"));
            Assert.Contains(linhas, l => l.Contains("linha-seguinte") && !l.Contains("Exceção"));
        }

        [Fact]
        public void ArquivoDeOutroDiaRecebeADataDeHojeAntesDasNovasLinhas()
        {
            String arquivo = Path.Combine(_pasta, "app.log");
            File.WriteAllText(arquivo, "linha-de-ontem\n");
            File.SetLastWriteTime(arquivo, DateTime.Now.AddDays(-1));
            SLogger logger = NovoLogger(arquivo, SLogLevel.DEBUG);

            logger.Info("linha-de-hoje");

            Assert.Contains("linha-de-hoje", EsperarConteudo(arquivo, "linha-de-hoje"));
            String datado = Path.Combine(_pasta, "app" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Equal("linha-de-ontem\n", File.ReadAllText(datado));
            Assert.DoesNotContain("linha-de-ontem", File.ReadAllText(arquivo));
        }
    }
}
