using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DranoRen;
using Xunit;

namespace NetExpressUpdater.Tests
{
    public class SigVerifierTests
    {
        /// <summary>
        /// Cria "conteúdo em Base64|assinatura em Base64" assinado por uma chave do próprio teste.
        /// </summary>
        internal static String CriarArquivoAssinado(String pasta, String nome, Byte[] conteudo)
        {
            // A fresh 2048-bit key is made on every call, and PersistKeyInCsp is false so it is
            // not kept in a key container. The signature therefore never matches the vendor key.
            Byte[] assinatura;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            using (SHA256Managed sha = new SHA256Managed())
            {
                rsa.PersistKeyInCsp = false;
                assinatura = rsa.SignHash(sha.ComputeHash(conteudo), CryptoConfig.MapNameToOID("SHA256"));
            }
            String caminho = Path.Combine(pasta, nome);
            File.WriteAllText(caminho, Convert.ToBase64String(conteudo) + "|" + Convert.ToBase64String(assinatura), Encoding.ASCII);
            return caminho;
        }

        [Fact]
        public void DecodificaOConteudoERecusaChaveQueNaoEDoFabricante()
        {
            String pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sig-" + Guid.NewGuid())).FullName;
            Byte[] conteudo = new Byte[5000];
            new Random(7).NextBytes(conteudo);
            String assinado = CriarArquivoAssinado(pasta, "pacote.exe.sig", conteudo);
            String saida = Path.Combine(pasta, "pacote.exe");

            // Verification fails, yet the decoded content has still been written to the output
            // path.
            Assert.False(SigVerifier.VerifyData(assinado, saida));
            Assert.Equal(conteudo, File.ReadAllBytes(saida));

            // Without the .sig name, VerifyData returns false and writes no output file.
            String semSig = Path.Combine(pasta, "pacote.bin");
            File.Copy(assinado, semSig);
            Assert.False(SigVerifier.VerifyData(semSig, saida + ".2"));
            Assert.False(File.Exists(saida + ".2"));
        }
    }
}
