using System;
using System.IO;
using System.Threading;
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
