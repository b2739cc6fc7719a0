using System;
using System.Linq;
using Embedded;
using Microsoft.Win32;
using NetExpressUpdaterUtil.Utils;
using Xunit;

namespace NetExpressUpdater.Tests
{
    /// <summary>
    /// These tests write and delete subtrees under HKEY_LOCAL_MACHINE, so they need write access to
    /// that hive. They all share the RegistryUtilities.Instance singleton.
    /// </summary>
    public class RegistryUtilitiesTests
    {
        // Os nomes das chaves são os ids que o stand-in de ResourceStrings devolve.
        private static readonly String Wow = ResourceStrings.ReadString(Environment.Is64BitOperatingSystem ? 3885 : 1141);
        private static readonly String Java = Wow + ResourceStrings.ReadString(7932);
        private static readonly String Fornecedor = Wow + ResourceStrings.ReadString(14862);
        private static readonly String Plugins = Wow + ResourceStrings.ReadString(3928);
        private static readonly String PluginsOrigem = Wow + ResourceStrings.ReadString(3856);
        private static readonly String Prefixo = ResourceStrings.ReadString(3955);

        private readonly RegistryUtilities _reg = RegistryUtilities.Instance;

        private static RegistryKey Nova(String caminho)
        {
            // The delete comes first, and it does not throw when the key is missing. That way each
            // test starts from an empty key, even if an earlier run left children behind.
            Registry.LocalMachine.DeleteSubKeyTree(caminho, false);
            return Registry.LocalMachine.CreateSubKey(caminho);
        }

        private static String[] Filhas(String caminho)
        {
            // The key must exist, because OpenSubKey returns null for a missing path. Sorting the
            // names lets Assert.Equal compare without depending on enumeration order.
            using (RegistryKey chave = Registry.LocalMachine.OpenSubKey(caminho))
                return chave.GetSubKeyNames().OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// The tree mixes DWord, Binary and MultiString values and has a nested child. A copy only
        /// passes AssertArvore if it recurses and keeps each value kind.
        /// </summary>
        private static void PreencherArvore(RegistryKey chave)
        {
            chave.SetValue("dword", 42, RegistryValueKind.DWord);
            chave.SetValue("binario", new Byte[] { 1, 2, 3 }, RegistryValueKind.Binary);
            using (RegistryKey neta = chave.CreateSubKey("neta"))
                neta.SetValue("multi", new[] { "a", "b" }, RegistryValueKind.MultiString);
        }

        private static void AssertArvore(String caminho)
        {
            using (RegistryKey chave = Registry.LocalMachine.OpenSubKey(caminho))
            using (RegistryKey neta = chave.OpenSubKey("neta"))
            {
                Assert.Equal(RegistryValueKind.DWord, chave.GetValueKind("dword"));
                Assert.Equal(42, chave.GetValue("dword"));
                Assert.Equal(RegistryValueKind.Binary, chave.GetValueKind("binario"));
                Assert.Equal(new Byte[] { 1, 2, 3 }, chave.GetValue("binario"));
                Assert.Equal(RegistryValueKind.MultiString, neta.GetValueKind("multi"));
                Assert.Equal(new[] { "a", "b" }, neta.GetValue("multi"));
            }
        }

        [Fact]
        public void PluginLigadoRefazOsPrefixadosEDesligadoCopiaTodos()
        {
            // The vendor key is cleared so that keys saved by another test cannot change the
            // result.
            Registry.LocalMachine.DeleteSubKeyTree(Fornecedor, false);
            using (RegistryKey origem = Nova(PluginsOrigem))
            {
                origem.CreateSubKey("outro").SetValue("Path", "/outro.so");
                origem.CreateSubKey(Prefixo + "origem").Close();
            }
            // This is a prefixed key that already sits in Plugins. Activation must remove it.
            Nova(Plugins).CreateSubKey(Prefixo + "antigo").Close();

            // Activation copies only the non-prefixed children of the source with their values. It
            // drops every prefixed child, both copied and pre-existing, and adds the key named by
            // id 6755.
            _reg.AtivarJavaPlugin();
            String[] ligado = Filhas(Plugins);
            Assert.Contains("outro", ligado);
            Assert.DoesNotContain(Prefixo + "origem", ligado);
            Assert.DoesNotContain(Prefixo + "antigo", ligado);
            Assert.Equal("/outro.so", Registry.LocalMachine.OpenSubKey(Plugins + @"\outro").GetValue("Path"));
            Assert.Contains(ResourceStrings.ReadString(6755), ligado);

            // Deactivation copies every child of the source, the prefixed ones included.
            _reg.DesativarJavaPlugin();
            Assert.Contains(Prefixo + "origem", Filhas(Plugins));
        }

        [Fact]
        public void VersaoPadraoGuardaAsOutrasNoFornecedorERestaurarAsDevolve()
        {
            String politica = Wow + ResourceStrings.ReadString(14807);
            // The policy value starts at 1 so that its reset to DWord 0 is visible.
            using (RegistryKey chave = Nova(politica))
                chave.SetValue(ResourceStrings.ReadString(9211), 1, RegistryValueKind.DWord);
            Registry.LocalMachine.DeleteSubKeyTree(Fornecedor, false);
            using (RegistryKey java = Nova(Java))
            {
                java.SetValue(ResourceStrings.ReadString(9732), "1.8");
                java.CreateSubKey("1.8").Close();
                using (RegistryKey antiga = java.CreateSubKey("1.6"))
                    PreencherArvore(antiga);
            }

            // Keeping version 1.8 leaves only that child under Java and moves every other version
            // under the vendor key.
            Assert.True(_reg.SetNetExpJavaKey("1.8"));
            Assert.Equal(new[] { "1.8" }, Filhas(Java));
            Assert.Equal(new[] { "1.6" }, Filhas(Fornecedor));
            using (RegistryKey chave = Registry.LocalMachine.OpenSubKey(politica))
            {
                Assert.Equal(0, chave.GetValue(ResourceStrings.ReadString(9211)));
                Assert.Equal(RegistryValueKind.DWord, chave.GetValueKind(ResourceStrings.ReadString(9211)));
            }

            // Restoring moves the saved versions back, leaves the vendor key empty, and keeps the
            // nested values and their kinds.
            Assert.True(_reg.RestoreJavaKeyDefault());
            Assert.Equal(new[] { "1.6", "1.8" }, Filhas(Java));
            Assert.Empty(Filhas(Fornecedor));
            AssertArvore(Java + @"\1.6");
        }

        [Fact]
        public void LimparApagaSoOsPluginsPrefixados()
        {
            using (RegistryKey plugins = Nova(Plugins))
            {
                plugins.CreateSubKey("outro").Close();
                plugins.CreateSubKey(Prefixo + "java").Close();
            }

            Assert.True(_reg.ClearJavaPluginKeys());

            Assert.Equal(new[] { "outro" }, Filhas(Plugins));
        }

        [Fact]
        public void CopiarMoverERenomearLevamValoresETipos()
        {
            using (RegistryKey raiz = Nova("teste-chaves"))
            using (RegistryKey destino = raiz.CreateSubKey("destino"))
            {
                using (RegistryKey origem = raiz.CreateSubKey("origem"))
                    PreencherArvore(origem);

                // CopyKeyTo keeps the name under another parent, while CopyKey makes a sibling
                // with a new name.
                _reg.CopyKeyTo(raiz, destino, "origem");
                _reg.CopyKey(raiz, "origem", "copia");
                AssertArvore(@"teste-chaves\destino\origem");
                AssertArvore(@"teste-chaves\copia");

                // Both the rename and the move must leave nothing behind at the source name.
                _reg.RenameSubKey(raiz, "copia", "renomeada");
                _reg.MoveSubKey(raiz, destino, "renomeada");
                Assert.False(_reg.ExistsKey(raiz, "copia"));
                Assert.False(_reg.ExistsKey(raiz, "renomeada"));
                Assert.True(_reg.ExistsKey(destino, "renomeada"));
                AssertArvore(@"teste-chaves\destino\renomeada");
            }
        }
    }
}
