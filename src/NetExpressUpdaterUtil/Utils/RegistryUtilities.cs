using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NetExpressUpdaterUtil.Comm.Data;
using NetExpressUpdaterUtil.Log;
using LorneDex;
using LorneDex.Logger;
using System.Windows.Forms;
using NetExpressUpdaterServerMessage.Utils;
using Embedded;

namespace NetExpressUpdaterUtil.Utils
{
    public class RegistryUtilities
    {
        /// <summary>
        /// The instance is created lazily on first access. The registry prefix and the application
        /// directory are fixed at that moment for the rest of the process.
        /// </summary>
        private static RegistryUtilities _instance = null;

        private String _strWow64Software;
        /// <summary>
        /// This flag is set only by AtivarJavaPlugin and DesativarJavaPlugin. Because the class is
        /// a singleton, the last call decides the flag for any later replication, including the one
        /// started from RestaurarInformacoes.
        /// </summary>
        private bool _bAtivarExtensao = false;
        private String _strJavaVendorKeyPath = ResourceStrings.ReadString(14862);
        private String _strAppDir;

        private RegistryUtilities()
        {
            // The registry prefix is chosen by OS bitness, not by process bitness. It is prepended
            // to almost every HKLM path in this class.
            if (Environment.Is64BitOperatingSystem)
            {
                _strWow64Software = ResourceStrings.ReadString(3885);
            }
            else
            {
                _strWow64Software = ResourceStrings.ReadString(1141);
            }

            // The application directory is the directory of the running executable plus a fixed
            // suffix. Runtime and plug-in paths written to the registry are built from it.
            _strAppDir = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + ResourceStrings.ReadString(14875);
        }

        public static RegistryUtilities Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RegistryUtilities();
                }
                return _instance;
            }
        }

        public void ReplicateMozillaPluginsInfoToNetExpress()
        {
            // Plug-in replication is skipped entirely while the embedded-runtime marker is set.
            // This keeps the keys written by ProcessarInformacoes from being overwritten.
            if (!IsChavesVersaoJavaEmbarcado())
            {
                RegistryKey jLocalMachineMozillaPluginsKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3856), true);
                // Two paths follow. If the source plug-in key exists, its entries are copied.
                // Otherwise the target key is only created, and the runtime entries are generated
                // from the JRE registration.
                if (jLocalMachineMozillaPluginsKey != null)
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // Both branches pass a parent path that the callee never reads. The prefix
                        // actually used is still _strWow64Software.
                        CreateInternetExplorerPluginProcessAssociatedKey(ResourceStrings.ReadString(3885));
                    }
                    else
                    {
                        CreateInternetExplorerPluginProcessAssociatedKey(ResourceStrings.ReadString(1141));
                    }
                    jLocalMachineMozillaPluginsKey.Close();
                }
                else
                {
                    // caso o plugin da chave principal nao exista, vamos criar a chave para evitar erros em tempo de execucao
                    RegistryKey jLocalMachineSoftwareKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
                    if (jLocalMachineSoftwareKey == null)
                    {
                        jLocalMachineSoftwareKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + ResourceStrings.ReadString(3928));
                        jLocalMachineSoftwareKey.Close();
                    }
                    jLocalMachineSoftwareKey.Close();
                    CreateOrDeleteMozillaJavaRuntimes();
                    if (_bAtivarExtensao)
                    {
                        CreateOrDeleteDefaultJavaMozillaRuntimes();
                    }
                }
            }
        }

        private void CreateInternetExplorerPluginProcessAssociatedKey(String parentPath)
        {
            RegistryKey jLocalMachineMozillaKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3856), true);

            RegistryKey jLocalMachineIEExtensionKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            if (jLocalMachineIEExtensionKey == null)
            {
                jLocalMachineIEExtensionKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + ResourceStrings.ReadString(3928));
                jLocalMachineIEExtensionKey.Close();
                // The key is closed and opened again with write access, so the same handle can
                // later receive subkeys and deletions.
                jLocalMachineIEExtensionKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            }

            // When the extension is active, entries with the prefix are not copied. They are
            // deleted and rebuilt below. When it is inactive, every entry is copied as it is.
            foreach (String strSubKeyName in jLocalMachineMozillaKey.GetSubKeyNames())
            {
                if (_bAtivarExtensao)
                {
                    // The same prefix string is used here and in every cleanup loop. Changing it
                    // in one place only would leave stale plug-in entries behind.
                    if (!strSubKeyName.StartsWith(ResourceStrings.ReadString(3955)))
                    {
                        CopyKeyTo(jLocalMachineMozillaKey, jLocalMachineIEExtensionKey, strSubKeyName);
                    }
                }
                else
                {
                    CopyKeyTo(jLocalMachineMozillaKey, jLocalMachineIEExtensionKey, strSubKeyName);
                }
            }

            if (_bAtivarExtensao)
            {
                foreach (String strSubKeyName in jLocalMachineIEExtensionKey.GetSubKeyNames())
                {
                    if (strSubKeyName.StartsWith(ResourceStrings.ReadString(3955)))
                    {
                        jLocalMachineIEExtensionKey.DeleteSubKeyTree(strSubKeyName);
                    }
                }

                CreateOrDeleteDefaultJavaMozillaRuntimes();
            }
            jLocalMachineIEExtensionKey.Close();
            jLocalMachineMozillaKey.Close();
        }

        private void CreateOrDeleteMozillaJavaRuntimes()
        {
            SLogInfo jLog = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            jLog.Funcao = ResourceStrings.ReadString(3974);
            jLog.Log(ResourceStrings.ReadString(4071), SLogLevel.INFO);
            RegistryKey jJavaRuntimeKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(4207), true);
            if (jJavaRuntimeKey != null)
            {
                String[] JreRootKeyNames = jJavaRuntimeKey.GetSubKeyNames();
                if (JreRootKeyNames.Length > 0)
                {
                    // The version used is whichever subkey name the registry lists last. No
                    // version comparison is done. With zero subkeys, nothing is written.
                    String versao = JreRootKeyNames[JreRootKeyNames.Length - 1];
                    RegistryKey JreKeyCurrentVersion = jJavaRuntimeKey.OpenSubKey(versao);
                    // If the chosen version key has no such value, runtimePath is null. The
                    // concatenation below then writes only the suffix.
                    String runtimePath = (String)JreKeyCurrentVersion.GetValue(ResourceStrings.ReadString(4250));
                    JreKeyCurrentVersion.Close();
                    CreateOrDeleteMozillaJavaRuntimes(versao, runtimePath);
                }
                jJavaRuntimeKey.Close();
            }
        }

        private void CreateOrDeleteMozillaJavaRuntimes(String versao, String runtimePath)
        {
            SLogInfo jLog = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            jLog.Funcao = ResourceStrings.ReadString(3974);
            jLog.Log(ResourceStrings.ReadString(4071), SLogLevel.INFO);

            RegistryKey jPluginsKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            // Every plug-in subkey that starts with the shared prefix is removed before the new
            // one is created, so only one such entry exists afterwards. This line throws if the
            // plug-ins key is missing, because the null check comes only afterwards.
            foreach (String strSubKeyName in jPluginsKey.GetSubKeyNames())
            {
                if (strSubKeyName.StartsWith(ResourceStrings.ReadString(3955)))
                {
                    jPluginsKey.DeleteSubKeyTree(strSubKeyName);
                }
            }
            jPluginsKey.Close();

            RegistryKey jLocalMachineSoftwareKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            if (jLocalMachineSoftwareKey == null)
            {
                jLog.Log(ResourceStrings.ReadString(4267), SLogLevel.DEBUG);
                jLocalMachineSoftwareKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + ResourceStrings.ReadString(3928));
                jLocalMachineSoftwareKey.Close();
                jLocalMachineSoftwareKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            }

            // The path checked for an existing plug-in key and the path created below are built
            // from different resource strings. Keep both in step when editing either one.
            RegistryKey jJavaPluginKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(4372) + versao, true);
            if (jJavaPluginKey != null)
            {
                jLog.Log(ResourceStrings.ReadString(4459), SLogLevel.DEBUG);
                jJavaPluginKey.Close();
                jLocalMachineSoftwareKey.DeleteSubKeyTree(ResourceStrings.ReadString(4372) + versao);
            }
            jLog.Log(ResourceStrings.ReadString(4607), SLogLevel.DEBUG);
            jJavaPluginKey = jLocalMachineSoftwareKey.CreateSubKey(ResourceStrings.ReadString(4640) + versao);
            jLog.Log(ResourceStrings.ReadString(4699), SLogLevel.DEBUG);

            String strValueName = ResourceStrings.ReadString(4782);
            jJavaPluginKey.SetValue(strValueName, ResourceStrings.ReadString(4805), RegistryValueKind.String);
            jJavaPluginKey.SetValue(ResourceStrings.ReadString(4880), ResourceStrings.ReadString(4905), RegistryValueKind.String);
            jJavaPluginKey.SetValue(ResourceStrings.ReadString(4912), runtimePath + ResourceStrings.ReadString(4921), RegistryValueKind.String);
            jJavaPluginKey.SetValue(ResourceStrings.ReadString(4966), ResourceStrings.ReadString(4989), RegistryValueKind.String);
            jJavaPluginKey.SetValue(ResourceStrings.ReadString(5032), ResourceStrings.ReadString(5045), RegistryValueKind.String);
            jJavaPluginKey.SetValue(ResourceStrings.ReadString(5070), ResourceStrings.ReadString(1885), RegistryValueKind.String);

            RegistryKey jLocalMachineMimeTypeKey = jJavaPluginKey.CreateSubKey(ResourceStrings.ReadString(5085));
            String strPluginPath = ResourceStrings.ReadString(5155);

            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5104), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5180), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5271), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5346), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5425), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5504), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5583), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5658), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5737), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5812), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5891), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5966), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6045), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6124), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6199), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6274), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6349), strValueName, strPluginPath);
            // This MIME type is the only one that gets its own value instead of strPluginPath.
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6424), strValueName, ResourceStrings.ReadString(6467));
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6510), strValueName, strPluginPath);

            jLocalMachineMimeTypeKey.Close();
            jJavaPluginKey.Close();
            jLocalMachineSoftwareKey.Close();
        }

        private void CreateOrDeleteDefaultJavaMozillaRuntimes()
        {
            SLogInfo jLog = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            jLog.Funcao = ResourceStrings.ReadString(6573);
            jLog.Log(ResourceStrings.ReadString(4071), SLogLevel.INFO);

            // The same prefix cleanup as in the per-version method runs here, so the default entry
            // replaces any earlier one rather than sitting beside it.
            RegistryKey jPluginsKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            foreach (String strSubKeyName in jPluginsKey.GetSubKeyNames())
            {
                if (strSubKeyName.StartsWith(ResourceStrings.ReadString(3955)))
                {
                    jPluginsKey.DeleteSubKeyTree(strSubKeyName);
                }
            }
            jPluginsKey.Close();

            RegistryKey jLocalMachineSoftwareKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            if (jLocalMachineSoftwareKey == null)
            {
                jLog.Log(ResourceStrings.ReadString(4267), SLogLevel.DEBUG);
                jLocalMachineSoftwareKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + ResourceStrings.ReadString(3928));
                jLocalMachineSoftwareKey.Close();
                jLocalMachineSoftwareKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            }

            RegistryKey jLocalMachineMozillaKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(6654), true);
            if (jLocalMachineMozillaKey != null)
            {
                jLog.Log(ResourceStrings.ReadString(4459), SLogLevel.DEBUG);
                jLocalMachineMozillaKey.Close();
                jLocalMachineSoftwareKey.DeleteSubKeyTree(ResourceStrings.ReadString(6654));
            }
            jLog.Log(ResourceStrings.ReadString(4607), SLogLevel.DEBUG);
            jLocalMachineMozillaKey = jLocalMachineSoftwareKey.CreateSubKey(ResourceStrings.ReadString(6755));
            jLog.Log(ResourceStrings.ReadString(4699), SLogLevel.DEBUG);

            String strValueName = ResourceStrings.ReadString(4782);
            jLocalMachineMozillaKey.SetValue(strValueName, ResourceStrings.ReadString(4805), RegistryValueKind.String);
            jLocalMachineMozillaKey.SetValue(ResourceStrings.ReadString(4880), ResourceStrings.ReadString(4905), RegistryValueKind.String);
            // The plug-in path points into the application's own directory (_strAppDir), not into
            // an installed JRE. This is the difference from the per-version method.
            jLocalMachineMozillaKey.SetValue(ResourceStrings.ReadString(4912), _strAppDir + ResourceStrings.ReadString(4921), RegistryValueKind.String);
            jLocalMachineMozillaKey.SetValue(ResourceStrings.ReadString(4966), ResourceStrings.ReadString(4989), RegistryValueKind.String);
            jLocalMachineMozillaKey.SetValue(ResourceStrings.ReadString(5032), ResourceStrings.ReadString(5045), RegistryValueKind.String);
            jLocalMachineMozillaKey.SetValue(ResourceStrings.ReadString(5070), ResourceStrings.ReadString(1885), RegistryValueKind.String);

            RegistryKey jLocalMachineMimeTypeKey = jLocalMachineMozillaKey.CreateSubKey(ResourceStrings.ReadString(5085));
            String strPluginPath = ResourceStrings.ReadString(5155);

            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5104), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5180), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5271), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5346), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5425), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5504), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5583), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5658), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5737), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5812), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5891), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(5966), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6045), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6124), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6199), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6274), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6349), strValueName, strPluginPath);
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6424), strValueName, ResourceStrings.ReadString(6467));
            CreateMimeTypeSubKey(jLocalMachineMimeTypeKey, ResourceStrings.ReadString(6510), strValueName, strPluginPath);

            jLocalMachineMimeTypeKey.Close();
            jLocalMachineMozillaKey.Close();
            jLocalMachineSoftwareKey.Close();
        }

        private void CreateMimeTypeSubKey(RegistryKey parentKey, String keyPath, String valueName, String value)
        {
            RegistryKey jKey = parentKey.CreateSubKey(keyPath);
            jKey.SetValue(valueName, value);
            jKey.Close();
        }

        private void CreateInternetExplorerPluginAssociatedKey(bool bJavaEmbarcado)
        {
            String strValue = (bJavaEmbarcado) ? ResourceStrings.ReadString(6828) : ResourceStrings.ReadString(1526);
            // OpenSubKey returns null if the vendor key is absent, and SetValue then throws.
            // Callers create that key first (ProcessarInformacoes) or run this only when the
            // marker was found (RemoveJavaRuntimeKeys).
            RegistryKey jJavaVendorKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);
            jJavaVendorKey.SetValue(ResourceStrings.ReadString(6831), strValue);
            jJavaVendorKey.Close();
        }

        /// <summary>
        /// This is true only when the vendor key exists and its flag value equals the marker
        /// string. A missing key or value makes the code throw, and the catch turns that into
        /// false. The key is opened writable, so a process without write access also gets false.
        /// </summary>
        public bool IsChavesVersaoJavaEmbarcado()
        {
            bool bRet = false;

            try
            {
                // OpenSubKey returns null when the key is absent. GetValue on null then throws,
                // and that exception is what yields false.
                RegistryKey jJavaVendorKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);
                String strJavaVendorKeyValue = (String)jJavaVendorKey.GetValue(ResourceStrings.ReadString(6831));

                jJavaVendorKey.Close();
                bRet = strJavaVendorKeyValue.Equals(ResourceStrings.ReadString(6828));
            }
            catch (Exception)
            {
                return false;
            }

            return bRet;
        }

        public void AtivarJavaPlugin()
        {
            _bAtivarExtensao = true;
            ReplicateMozillaPluginsInfoToNetExpress();
        }

        public void DesativarJavaPlugin()
        {
            _bAtivarExtensao = false;
            ReplicateMozillaPluginsInfoToNetExpress();
        }

        private void CreateJavaRuntimeKeys(String strNovoRuntimePath)
        {
            SLogInfo jLog = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            jLog.Funcao = ResourceStrings.ReadString(6846);
            jLog.Log(ResourceStrings.ReadString(6907), SLogLevel.INFO);
            // Last() throws on an empty string. Only one trailing backslash is removed, so
            // "C:\\jre\\" becomes "C:\\jre".
            if (strNovoRuntimePath.Last() == '\\')
            {
                strNovoRuntimePath = strNovoRuntimePath.Remove(strNovoRuntimePath.Length - 1);
            }
            jLog.Log(ResourceStrings.ReadString(7002), SLogLevel.DEBUG);

            RegistryKey jRuntimeKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7065), true);
            if (jRuntimeKey == null)
            {
                jRuntimeKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + ResourceStrings.ReadString(7065));
                jRuntimeKey.Close();
                jRuntimeKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7065), true);
            }
            jLog.Log(ResourceStrings.ReadString(7150), SLogLevel.DEBUG);
            // The runtime key is written before the plug-in key. The vendor marker is set last
            // (CreateInternetExplorerPluginAssociatedKey(true)), so it is present only after all
            // the runtime values have been written.
            jRuntimeKey.SetValue(ResourceStrings.ReadString(4250), strNovoRuntimePath, RegistryValueKind.String);
            jRuntimeKey.SetValue(ResourceStrings.ReadString(7205), ResourceStrings.ReadString(1526), RegistryValueKind.String);
            jRuntimeKey.SetValue(ResourceStrings.ReadString(7230), strNovoRuntimePath + ResourceStrings.ReadString(7251), RegistryValueKind.String);
            jRuntimeKey.Close();

            RegistryKey jPluginKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7290), true);
            if (jPluginKey == null)
            {
                jPluginKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + ResourceStrings.ReadString(7290));
                jPluginKey.Close();
                jPluginKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7290), true);
            }
            jPluginKey.SetValue(ResourceStrings.ReadString(7383), ResourceStrings.ReadString(6828), RegistryValueKind.String);
            // Several values are deliberately set to an empty string rather than left out. The
            // value names therefore exist with empty data.
            jPluginKey.SetValue(ResourceStrings.ReadString(7388), "", RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7407), ResourceStrings.ReadString(7416), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7419), "", RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7426), ResourceStrings.ReadString(7449), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7454), "", RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7485), ResourceStrings.ReadString(7514), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7529), strNovoRuntimePath + ResourceStrings.ReadString(3508), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7550), "", RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7567), "", RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7614), "", RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7631), ResourceStrings.ReadString(1526), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7640), ResourceStrings.ReadString(6828), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7659), ResourceStrings.ReadString(6828), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7674), ResourceStrings.ReadString(1526), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7695), ResourceStrings.ReadString(1526), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7726), "", RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7757), ResourceStrings.ReadString(7778), RegistryValueKind.String);
            jPluginKey.SetValue(ResourceStrings.ReadString(7799), ResourceStrings.ReadString(7822), RegistryValueKind.String);
            jPluginKey.Close();
            jLog.Log(ResourceStrings.ReadString(7847), SLogLevel.DEBUG);
            // Setting the marker makes IsChavesVersaoJavaEmbarcado return true. From then on,
            // ReplicateMozillaPluginsInfoToNetExpress does nothing.
            CreateInternetExplorerPluginAssociatedKey(true);
        }

        /// <summary>
        /// This runs only while the marker is set. It removes the embedded runtime subkey and then
        /// flips the marker to its other value.
        /// </summary>
        private void RemoveJavaRuntimeKeys()
        {
            if (IsChavesVersaoJavaEmbarcado())
            {
                RegistryKey jJavaSoftKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7932), true);
                if (ExistsKey(jJavaSoftKey, ResourceStrings.ReadString(7999)))
                {
                    jJavaSoftKey.DeleteSubKeyTree(ResourceStrings.ReadString(7999));
                }
                jJavaSoftKey.Close();
                CreateInternetExplorerPluginAssociatedKey(false);
            }
        }

        /// <summary>
        /// The order matters. First any earlier policy backup is cleared, then the policies are
        /// backed up and replaced. Next the Java keys are moved to the backup, then the plug-ins.
        /// Only after that are the runtime keys and policy files written. Any exception is logged
        /// and returns false, and the steps already done are not rolled back.
        /// </summary>
        public bool ProcessarInformacoes(AtivacaoJavaEmbarcadoData data)
        {
            SLogInfo jLog = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            jLog.Funcao = ResourceStrings.ReadString(8016);
            jLog.Log(ResourceStrings.ReadString(8057), SLogLevel.INFO);
            try
            {
                jLog.Log(ResourceStrings.ReadString(8174), SLogLevel.DEBUG);
                RegistryKey jJavaSoftKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7932), true);
                RegistryKey jNetExpJreKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);
                if (jNetExpJreKey == null)
                {
                    jLog.Log(ResourceStrings.ReadString(8275) + _strWow64Software + _strJavaVendorKeyPath + ResourceStrings.ReadString(8322), SLogLevel.DEBUG);
                    jNetExpJreKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + _strJavaVendorKeyPath);
                    jNetExpJreKey.Close();
                    jLog.Log(ResourceStrings.ReadString(8393), SLogLevel.DEBUG);
                    jNetExpJreKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);
                }
                jLog.Log(ResourceStrings.ReadString(8448), SLogLevel.DEBUG);
                // Any existing policy backup is discarded, so a second run backs up whatever
                // policy is current at that time.
                if (ExistsKey(jNetExpJreKey, ResourceStrings.ReadString(8519)))
                {
                    jNetExpJreKey.DeleteSubKeyTree(ResourceStrings.ReadString(8519));
                }
                jLog.Log(ResourceStrings.ReadString(8542), SLogLevel.DEBUG);
                RegistryKey jPoliciesKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(8647), true);
                if (jPoliciesKey != null)
                {
                    jLog.Log(ResourceStrings.ReadString(8688), SLogLevel.DEBUG);
                    if (ExistsKey(jPoliciesKey, ResourceStrings.ReadString(8773)))
                    {
                        jLog.Log(ResourceStrings.ReadString(8786), SLogLevel.DEBUG);
                        RegistryKey jPoliciesBackupKey = jNetExpJreKey.OpenSubKey(ResourceStrings.ReadString(8519));
                        if (jPoliciesBackupKey == null)
                        {
                            jLog.Log(ResourceStrings.ReadString(8891), SLogLevel.DEBUG);
                            jPoliciesBackupKey = jNetExpJreKey.CreateSubKey(ResourceStrings.ReadString(8519));
                            jPoliciesBackupKey.Close();
                            jPoliciesBackupKey = jNetExpJreKey.OpenSubKey(ResourceStrings.ReadString(8519), true);
                        }
                        jLog.Log(ResourceStrings.ReadString(9043), SLogLevel.DEBUG);
                        // The current policy subkey is moved into the backup and then recreated
                        // with a single value. That value is the only content of the new policy
                        // key.
                        MoveSubKey(jPoliciesKey, jPoliciesBackupKey, ResourceStrings.ReadString(8773));
                        RegistryKey jNewPolicyKey = jPoliciesKey.CreateSubKey(ResourceStrings.ReadString(8773));
                        jLog.Log(ResourceStrings.ReadString(9120), SLogLevel.DEBUG);
                        // With RegistryValueKind.DWord, the string data has to convert to an
                        // integer. Otherwise SetValue throws and the whole method returns false.
                        jNewPolicyKey.SetValue(ResourceStrings.ReadString(9211), ResourceStrings.ReadString(1526), RegistryValueKind.DWord);
                        jNewPolicyKey.Close();
                        jPoliciesBackupKey.Close();
                    }
                    jPoliciesKey.Close();
                }
                jLog.Log(ResourceStrings.ReadString(9244), SLogLevel.DEBUG);
                if (jJavaSoftKey != null)
                {
                    jLog.Log(ResourceStrings.ReadString(9319), SLogLevel.DEBUG);
                    RegistryKey jJavaSoftBackupKey = jNetExpJreKey.CreateSubKey(ResourceStrings.ReadString(9374));
                    // The subkeys and the values of the Java key are backed up in separate passes,
                    // because MoveSubKey only handles subkeys. The values are copied, not moved,
                    // so they stay on the original key and are overwritten further down.
                    foreach (String keyName in jJavaSoftKey.GetSubKeyNames())
                    {
                        MoveSubKey(jJavaSoftKey, jJavaSoftBackupKey, keyName);
                    }
                    jLog.Log(ResourceStrings.ReadString(9423), SLogLevel.DEBUG);
                    foreach (String valueName in jJavaSoftKey.GetValueNames())
                    {
                        jJavaSoftBackupKey.SetValue(valueName, jJavaSoftKey.GetValue(valueName));
                    }
                    jLog.Log(ResourceStrings.ReadString(9464), SLogLevel.DEBUG);
                    // MoveSubKey already deletes each subkey it moves. This pass removes any
                    // subkey that is still present, so the key ends up with no children before the
                    // new values are written.
                    foreach (String keyName in jJavaSoftKey.GetSubKeyNames())
                    {
                        jJavaSoftKey.DeleteSubKeyTree(keyName);
                    }
                    jJavaSoftBackupKey.Close();
                }
                else
                {
                    jLog.Log(ResourceStrings.ReadString(9521), SLogLevel.DEBUG);
                    jJavaSoftKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + ResourceStrings.ReadString(7932));
                    jJavaSoftKey.Close();
                    jJavaSoftKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7932), true);
                }
                // These three values are written on every run, both when the key was just created
                // and when it was emptied above.
                jLog.Log(ResourceStrings.ReadString(9600), SLogLevel.DEBUG);
                jJavaSoftKey.SetValue(ResourceStrings.ReadString(9695), ResourceStrings.ReadString(1885));
                jJavaSoftKey.SetValue(ResourceStrings.ReadString(9732), ResourceStrings.ReadString(9761));
                jJavaSoftKey.SetValue(ResourceStrings.ReadString(9768), ResourceStrings.ReadString(7999));
                jJavaSoftKey.Close();

                jLog.Log(ResourceStrings.ReadString(9805), SLogLevel.DEBUG);
                RegistryKey jPluginCorrenteKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
                // If the plug-ins key did not exist, there is nothing to back up, so only the
                // default entry is created.
                if (jPluginCorrenteKey == null)
                {
                    jLog.Log(ResourceStrings.ReadString(9943), SLogLevel.DEBUG);
                    jPluginCorrenteKey = Registry.LocalMachine.CreateSubKey(_strWow64Software + ResourceStrings.ReadString(3928));
                    jPluginCorrenteKey.Close();
                    jPluginCorrenteKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
                    jLog.Log(ResourceStrings.ReadString(10040), SLogLevel.DEBUG);
                    CreateOrDeleteDefaultJavaMozillaRuntimes();
                }
                else
                {
                    jLog.Log(ResourceStrings.ReadString(10133), SLogLevel.DEBUG);
                    RegistryKey jPluginCorrenteJavaKey = jNetExpJreKey.OpenSubKey(ResourceStrings.ReadString(3928), true);
                    if (jPluginCorrenteJavaKey == null)
                    {
                        jLog.Log(ResourceStrings.ReadString(10168), SLogLevel.DEBUG);
                        jPluginCorrenteJavaKey = jNetExpJreKey.CreateSubKey(ResourceStrings.ReadString(3928));
                        jPluginCorrenteJavaKey.Close();
                        jPluginCorrenteJavaKey = jNetExpJreKey.OpenSubKey(ResourceStrings.ReadString(3928), true);
                    }
                    jLog.Log(ResourceStrings.ReadString(10259), SLogLevel.DEBUG);
                    // Only entries with the shared prefix are moved to the backup. Other plug-ins
                    // stay in place.
                    foreach (String keyName in jPluginCorrenteKey.GetSubKeyNames())
                    {
                        if (keyName.StartsWith(ResourceStrings.ReadString(3955)))
                        {
                            MoveSubKey(jPluginCorrenteKey, jPluginCorrenteJavaKey, keyName);
                        }
                    }
                    jLog.Log(ResourceStrings.ReadString(10040), SLogLevel.DEBUG);
                    CreateOrDeleteDefaultJavaMozillaRuntimes();
                    jPluginCorrenteJavaKey.Close();
                    jPluginCorrenteKey.Close();
                }
                jNetExpJreKey.Close();
                // Runtime keys are written after the Java and plug-in keys have been backed up and
                // emptied.
                CreateJavaRuntimeKeys(_strAppDir);
                CreateOrModifyRegistryPolFiles(data);
            }
            catch (Exception ex)
            {
                jLog.Log(ResourceStrings.ReadString(8174), SLogLevel.ERROR, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The policy file location depends on the OS major version. Version 5 uses the path passed
        /// in directly. Version 6 and later use subfolders of it. Any other major version leaves
        /// the path empty and skips the whole per-user file step.
        /// </summary>
        private void CreateOrModifyRegistryPolFiles(AtivacaoJavaEmbarcadoData data)
        {
            SLogInfo jLog = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            jLog.Funcao = ResourceStrings.ReadString(10346);
            jLog.Log(ResourceStrings.ReadString(10395), SLogLevel.INFO);

            String strAppDataPath = data.AppDataPath;
            String strDadosNetExpressPath = data.DadosNetExpressPath;
            // Both paths need at least one character (Last() throws on empty). One trailing
            // backslash is removed before fixed suffixes are appended.
            if (strAppDataPath.Last() == '\\')
            {
                strAppDataPath = strAppDataPath.Remove(strAppDataPath.Length - 1);
            }
            if (strDadosNetExpressPath.Last() == '\\')
            {
                strDadosNetExpressPath = strDadosNetExpressPath.Remove(strDadosNetExpressPath.Length - 1);
            }

            String strLocalGroupPolicyAppDataPath = "";
            RegFileWriter jRegFile = null;
            String strGroupPolicyRootPath = "";
            OperatingSystem jOsInfo = Environment.OSVersion;

            jLog.Log(ResourceStrings.ReadString(10559), SLogLevel.DEBUG);
            if (jOsInfo.Version.Major == 5)
            {
                jLog.Log(ResourceStrings.ReadString(10674), SLogLevel.DEBUG);
                strGroupPolicyRootPath = strAppDataPath;
                strLocalGroupPolicyAppDataPath = strAppDataPath + ResourceStrings.ReadString(10701);
            }
            else if (jOsInfo.Version.Major >= 6)
            {
                jLog.Log(ResourceStrings.ReadString(10786), SLogLevel.DEBUG);
                strGroupPolicyRootPath = strAppDataPath + ResourceStrings.ReadString(10821);
                strLocalGroupPolicyAppDataPath = strAppDataPath + ResourceStrings.ReadString(10846);
            }
            jLog.Log(ResourceStrings.ReadString(10955) + strLocalGroupPolicyAppDataPath + ResourceStrings.ReadString(10994), SLogLevel.DEBUG);

            if (strLocalGroupPolicyAppDataPath.Length > 0)
            {
                // If an earlier per-user policy file exists, it is copied to the data folder and
                // then deleted. Overwriting is allowed, so a repeated run replaces the earlier
                // backup copy.
                if (File.Exists(strLocalGroupPolicyAppDataPath))
                {
                    jLog.Log(ResourceStrings.ReadString(10999), SLogLevel.DEBUG);
                    if (jOsInfo.Version.Major >= 6)
                    {
                        jLog.Log(ResourceStrings.ReadString(11080), SLogLevel.DEBUG);
                        // On version 6 and later, the file work runs inside an
                        // ImpersonateProcessObj scope. The same operations are done without it on
                        // version 5.
                        using (new ImpersonateProcessObj())
                        {
                            File.Copy(strLocalGroupPolicyAppDataPath, strDadosNetExpressPath + ResourceStrings.ReadString(11131), true);
                            File.Delete(strLocalGroupPolicyAppDataPath);
                        }
                    }
                    else
                    {
                        File.Copy(strLocalGroupPolicyAppDataPath, strDadosNetExpressPath + ResourceStrings.ReadString(11131), true);
                        File.Delete(strLocalGroupPolicyAppDataPath);
                    }
                }
                else
                {
                    jLog.Log(ResourceStrings.ReadString(11182), SLogLevel.DEBUG);
                    if (jOsInfo.Version.Major >= 6)
                    {
                        using (new ImpersonateProcessObj())
                        {
                            if (!Directory.Exists(strGroupPolicyRootPath + ResourceStrings.ReadString(11243)))
                            {
                                Directory.CreateDirectory(strGroupPolicyRootPath + ResourceStrings.ReadString(11243));
                            }
                            if (!Directory.Exists(strGroupPolicyRootPath + ResourceStrings.ReadString(11252)))
                            {
                                Directory.CreateDirectory(strGroupPolicyRootPath + ResourceStrings.ReadString(11252));
                            }
                            if (!Directory.Exists(strGroupPolicyRootPath + ResourceStrings.ReadString(11271)))
                            {
                                Directory.CreateDirectory(strGroupPolicyRootPath + ResourceStrings.ReadString(11271));
                            }
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(strGroupPolicyRootPath + ResourceStrings.ReadString(11243)))
                        {
                            Directory.CreateDirectory(strGroupPolicyRootPath + ResourceStrings.ReadString(11243));
                        }
                        if (!Directory.Exists(strGroupPolicyRootPath + ResourceStrings.ReadString(11252)))
                        {
                            Directory.CreateDirectory(strGroupPolicyRootPath + ResourceStrings.ReadString(11252));
                        }
                        if (!Directory.Exists(strGroupPolicyRootPath + ResourceStrings.ReadString(11271)))
                        {
                            Directory.CreateDirectory(strGroupPolicyRootPath + ResourceStrings.ReadString(11271));
                        }
                    }
                }

                // The new policy file is built from fixed lines and values. Only the application
                // directory varies.
                jLog.Log(ResourceStrings.ReadString(11312), SLogLevel.DEBUG);
                jRegFile = new RegFileWriter();
                jRegFile.AddLine(ResourceStrings.ReadString(11379));
                jRegFile.AddLine(ResourceStrings.ReadString(11424));
                jRegFile.AddValue(ResourceStrings.ReadString(1357), ResourceStrings.ReadString(1458));
                jRegFile.AddValue(ResourceStrings.ReadString(1467), ResourceStrings.ReadString(1526));
                jRegFile.AddValue(ResourceStrings.ReadString(1529), ResourceStrings.ReadString(1606));
                jRegFile.AddValue(ResourceStrings.ReadString(1617), ResourceStrings.ReadString(1526));
                jRegFile.AddValue(ResourceStrings.ReadString(1714), ResourceStrings.ReadString(1751));
                jRegFile.AddValue(ResourceStrings.ReadString(1900), ResourceStrings.ReadString(11483));
                jRegFile.AddLine(ResourceStrings.ReadString(11586));
                jRegFile.AddLine(ResourceStrings.ReadString(11424));
                jRegFile.AddValue(ResourceStrings.ReadString(11631), ResourceStrings.ReadString(11700));
                jRegFile.AddValue(ResourceStrings.ReadString(11711), ResourceStrings.ReadString(9761));
                jRegFile.AddValue(ResourceStrings.ReadString(11776), ResourceStrings.ReadString(11837));
                jRegFile.AddValue(ResourceStrings.ReadString(11852), _strAppDir + ResourceStrings.ReadString(11909));
                jRegFile.AddValue(ResourceStrings.ReadString(11938), ResourceStrings.ReadString(7999));
                jRegFile.AddValue(ResourceStrings.ReadString(12001), ResourceStrings.ReadString(12062));
                jRegFile.AddValue(ResourceStrings.ReadString(12069), ResourceStrings.ReadString(12134));
                jRegFile.AddValue(ResourceStrings.ReadString(12217), ResourceStrings.ReadString(1458));
                jRegFile.AddValue(ResourceStrings.ReadString(12280), "");

                if (jOsInfo.Version.Major >= 6)
                {
                    jLog.Log(ResourceStrings.ReadString(11080), SLogLevel.DEBUG);
                    using (new ImpersonateProcessObj())
                    {
                        jRegFile.Save(strLocalGroupPolicyAppDataPath);
                    }
                }
                else
                {
                    jRegFile.Save(strLocalGroupPolicyAppDataPath);
                }
                jLog.Log(ResourceStrings.ReadString(12337), SLogLevel.DEBUG);
            }

            jLog.Log(ResourceStrings.ReadString(12396), SLogLevel.DEBUG);
            // The system root is read from an environment variable. If it is unset, the paths
            // below become relative to the current directory.
            String strSystemRootPath = Environment.GetEnvironmentVariable(ResourceStrings.ReadString(12483));
            jLog.Log(ResourceStrings.ReadString(11182), SLogLevel.DEBUG);
            if (!Directory.Exists(strSystemRootPath + ResourceStrings.ReadString(11243)))
            {
                jLog.Log(ResourceStrings.ReadString(12496), SLogLevel.INFO);
                Directory.CreateDirectory(strSystemRootPath + ResourceStrings.ReadString(11243));
            }
            jLog.Log(ResourceStrings.ReadString(12515), SLogLevel.INFO);
            if (!Directory.Exists(strSystemRootPath + ResourceStrings.ReadString(11252)))
            {
                jLog.Log(ResourceStrings.ReadString(12530), SLogLevel.INFO);
                Directory.CreateDirectory(strSystemRootPath + ResourceStrings.ReadString(11252));
            }
            jLog.Log(ResourceStrings.ReadString(12549), SLogLevel.INFO);
            if (!Directory.Exists(strSystemRootPath + ResourceStrings.ReadString(11271)))
            {
                jLog.Log(ResourceStrings.ReadString(12564), SLogLevel.INFO);
                Directory.CreateDirectory(strSystemRootPath + ResourceStrings.ReadString(11271));
            }
            jLog.Log(ResourceStrings.ReadString(12583), SLogLevel.INFO);

            String strSysRootGpEditMscPath = strSystemRootPath + ResourceStrings.ReadString(12598);
            // The existing file is renamed with a backup suffix, not copied. If a backup from an
            // earlier run already exists, it is kept and the current file is deleted.
            MakeFileBackUp(strSysRootGpEditMscPath);
            // Failures while writing this file are logged and passed on, so the per-user policy
            // file is not written and the activation reports the failure.
            try
            {
                jLog.Log(ResourceStrings.ReadString(12689), SLogLevel.INFO);
                if (File.Exists(strSysRootGpEditMscPath))
                {
                    jLog.Log(ResourceStrings.ReadString(12704), SLogLevel.INFO);
                    File.Delete(strSysRootGpEditMscPath);
                }
                jLog.Log(ResourceStrings.ReadString(12723), SLogLevel.INFO);
                jRegFile = new RegFileWriter();
                jRegFile.AddValue(ResourceStrings.ReadString(12738), ResourceStrings.ReadString(12799));
                jRegFile.AddKey(ResourceStrings.ReadString(12810));
                jRegFile.AddValue(ResourceStrings.ReadString(12885), ResourceStrings.ReadString(12936));
                jRegFile.AddValue(ResourceStrings.ReadString(12945), ResourceStrings.ReadString(12799));
                jRegFile.AddValue(ResourceStrings.ReadString(13006), ResourceStrings.ReadString(13091));
                jRegFile.AddValue(ResourceStrings.ReadString(1357), ResourceStrings.ReadString(1458));
                jRegFile.AddValue(ResourceStrings.ReadString(1529), ResourceStrings.ReadString(1606));
                jLog.Log(ResourceStrings.ReadString(13100), SLogLevel.INFO);
                jLog.Log(ResourceStrings.ReadString(13115) + System.Security.Principal.WindowsIdentity.GetCurrent().Name, SLogLevel.INFO);
                // The JConsole options are built from the trimmed AppData path and stored as one
                // of the written values.
                string arguments = JConsoleOptions.GetJConsoleOptions(strAppDataPath);
                jLog.Log(ResourceStrings.ReadString(13138), SLogLevel.INFO);
                jLog.Log(ResourceStrings.ReadString(13153) + arguments, SLogLevel.INFO);
                jRegFile.AddValue(ResourceStrings.ReadString(1760), arguments);
                jRegFile.AddValue(ResourceStrings.ReadString(13174), ResourceStrings.ReadString(13227));
                jRegFile.AddKey(ResourceStrings.ReadString(13238));
                jRegFile.AddValue(ResourceStrings.ReadString(11631), ResourceStrings.ReadString(1458));
                jRegFile.AddValue(ResourceStrings.ReadString(11711), ResourceStrings.ReadString(9761));
                jRegFile.AddValue(ResourceStrings.ReadString(11776), ResourceStrings.ReadString(11837));
                jRegFile.AddValue(ResourceStrings.ReadString(11852), _strAppDir + ResourceStrings.ReadString(11909));
                jRegFile.AddValue(ResourceStrings.ReadString(11938), ResourceStrings.ReadString(7999));
                jRegFile.AddValue(ResourceStrings.ReadString(12001), ResourceStrings.ReadString(12062));
                jRegFile.AddValue(ResourceStrings.ReadString(12069), ResourceStrings.ReadString(12134));
                jRegFile.AddValue(ResourceStrings.ReadString(12217), ResourceStrings.ReadString(1458));
                jRegFile.AddValue(ResourceStrings.ReadString(12280), "");
                jLog.Log(ResourceStrings.ReadString(13305), SLogLevel.INFO);
                jRegFile.Save(strSysRootGpEditMscPath);
                jLog.Log(ResourceStrings.ReadString(12337), SLogLevel.DEBUG);
            }
            catch (Exception ex)
            {
                jLog.Log(ResourceStrings.ReadString(13320) + ex.ToString(), SLogLevel.INFO);
                throw;
            }

            String strUserRegistryPolPath = strSystemRootPath + ResourceStrings.ReadString(13343);
            jLog.Log(ResourceStrings.ReadString(13420) + strUserRegistryPolPath + ResourceStrings.ReadString(10994), SLogLevel.DEBUG);
            // The same rename-to-backup rule as above applies here. Afterwards File.Exists is
            // false unless the rename failed, so the extra copy to the data folder normally does
            // not run.
            MakeFileBackUp(strUserRegistryPolPath);
            jLog.Log(ResourceStrings.ReadString(13479), SLogLevel.INFO);
            if (File.Exists(strUserRegistryPolPath))
            {
                File.Copy(strUserRegistryPolPath, strDadosNetExpressPath + ResourceStrings.ReadString(13494), true);
            }
            jLog.Log(ResourceStrings.ReadString(13531), SLogLevel.INFO);
            jRegFile = new RegFileWriter();
            // The URL is built from the file path with backslashes turned into forward slashes,
            // followed by one further fixed replacement. For example, a path like "C:\\W\\f" gets
            // the prefix and becomes ".../C:/W/f" before that replacement.
            String strRegistryPolUrl = ResourceStrings.ReadString(13548) + strSysRootGpEditMscPath;
            strRegistryPolUrl = strRegistryPolUrl.Replace('\\', '/');
            strRegistryPolUrl = strRegistryPolUrl.Replace(ResourceStrings.ReadString(3497), ResourceStrings.ReadString(13559));
            jRegFile.AddValue(ResourceStrings.ReadString(13564), strRegistryPolUrl);
            jRegFile.AddValue(ResourceStrings.ReadString(13613), ResourceStrings.ReadString(1458));
            jRegFile.Save(strUserRegistryPolPath);
            jLog.Log(ResourceStrings.ReadString(13682), SLogLevel.DEBUG);
        }

        /// <summary>
        /// A missing file is not an error; nothing happens.
        /// </summary>
        private void MakeFileBackUp(String caminho)
        {
            if (File.Exists(caminho))
            {
                if (File.Exists(caminho + ResourceStrings.ReadString(13733)))
                {
                    File.Delete(caminho);
                }
                else
                {
                    File.Move(caminho, caminho + ResourceStrings.ReadString(13733));
                }
            }
        }

        /// <summary>
        /// Restaura as informações de versão default do jre
        /// </summary>
        public bool RestaurarInformacoes(AtivacaoJavaEmbarcadoData data)
        {
            SLogInfo jLog = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            jLog.Funcao = ResourceStrings.ReadString(13748);
            jLog.Log(ResourceStrings.ReadString(13789), SLogLevel.INFO);
            try
            {
                jLog.Log(ResourceStrings.ReadString(13955), SLogLevel.DEBUG);
                // The runtime keys are removed first, while the marker is still set, because
                // RemoveJavaRuntimeKeys checks the marker before it acts.
                RemoveJavaRuntimeKeys();
                RegistryKey jChaveOrigin = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath + ResourceStrings.ReadString(14066), true);
                RegistryKey jChaveDestino = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7932), true);
                RegistryKey jNetExpJreKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);
                jLog.Log(ResourceStrings.ReadString(14117), SLogLevel.DEBUG);
                if (jChaveOrigin != null)
                {
                    jLog.Log(ResourceStrings.ReadString(14230), SLogLevel.DEBUG);
                    foreach (String keyName in jChaveOrigin.GetSubKeyNames())
                    {
                        // A subkey of the same name is deleted before the move. The restored
                        // backup replaces it completely instead of merging with leftover values.
                        RegistryKey subKey = jChaveDestino.OpenSubKey(keyName);
                        if (subKey != null)
                        {
                            subKey.Close();
                            jChaveDestino.DeleteSubKeyTree(keyName);
                        }
                        MoveSubKey(jChaveOrigin, jChaveDestino, keyName);
                    }
                    jLog.Log(ResourceStrings.ReadString(14349), SLogLevel.DEBUG);
                    foreach (String valueName in jChaveOrigin.GetValueNames())
                    {
                        var value = jChaveOrigin.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        var kind = jChaveOrigin.GetValueKind(valueName);
                        jChaveDestino.SetValue(valueName, value, kind);
                    }
                    jChaveOrigin.Close();
                    jChaveDestino.Close();
                    // The Java backup subtree is deleted only after all its subkeys and values
                    // have been restored.
                    jNetExpJreKey.DeleteSubKeyTree(ResourceStrings.ReadString(9374));
                }

                RegistryKey jPluginBackupKey = jNetExpJreKey.OpenSubKey(ResourceStrings.ReadString(3928), true);
                RegistryKey jPluginKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
                jLog.Log(ResourceStrings.ReadString(14418), SLogLevel.DEBUG);
                // If the plug-in backup key is absent, this throws. The catch returns false, and
                // the steps already done stay in effect.
                foreach (String keyName in jPluginBackupKey.GetSubKeyNames())
                {
                    if (keyName.StartsWith(ResourceStrings.ReadString(3955)))
                    {
                        MoveSubKey(jPluginBackupKey, jPluginKey, keyName);
                    }
                }
                jPluginKey.Close();
                jPluginBackupKey.Close();
                jNetExpJreKey.Close();
                // Replication runs again after the marker has been cleared, so plug-in entries are
                // rebuilt according to the current _bAtivarExtensao.
                ReplicateMozillaPluginsInfoToNetExpress();

                jLog.Log(ResourceStrings.ReadString(14487), SLogLevel.DEBUG);
                String strAppDataPath = data.AppDataPath;
                String strDadosNetExpressPath = data.DadosNetExpressPath;

                if (strAppDataPath.Last() == '\\')
                {
                    strAppDataPath = strAppDataPath.Remove(strAppDataPath.Length - 1);
                }

                if (strDadosNetExpressPath.Last() == '\\')
                {
                    strDadosNetExpressPath = strDadosNetExpressPath.Remove(strDadosNetExpressPath.Length - 1);
                }

                String strLocalGroupPolicyPath = "";

                OperatingSystem osInfo = Environment.OSVersion;
                if (osInfo.Version.Major == 5)
                {
                    strLocalGroupPolicyPath = strAppDataPath + ResourceStrings.ReadString(10701);
                }
                else if (osInfo.Version.Major >= 6)
                {
                    strLocalGroupPolicyPath = strAppDataPath + ResourceStrings.ReadString(10846);
                }
                jLog.Log(ResourceStrings.ReadString(14487), SLogLevel.DEBUG);
                // When no backed-up copy exists, the per-user policy file written earlier is
                // deleted instead of restored.
                if (File.Exists(strLocalGroupPolicyPath))
                {
                    if (File.Exists(strDadosNetExpressPath + ResourceStrings.ReadString(11131)))
                    {
                        File.Copy(strDadosNetExpressPath + ResourceStrings.ReadString(11131), strLocalGroupPolicyPath, true);
                        File.Delete(strDadosNetExpressPath + ResourceStrings.ReadString(11131));
                    }
                    else
                    {
                        File.Delete(strLocalGroupPolicyPath);
                    }
                }

                jLog.Log(ResourceStrings.ReadString(14582), SLogLevel.DEBUG);
                String strSystemRootPath = Environment.GetEnvironmentVariable(ResourceStrings.ReadString(12483));
                String strPolicyFilePath = strSystemRootPath + ResourceStrings.ReadString(10701);
                // System policy files are restored only when the policy folder exists. Each one is
                // restored only if its backup file is present, and it replaces the current file.
                if (Directory.Exists(strSystemRootPath + ResourceStrings.ReadString(11271)))
                {
                    strPolicyFilePath = strSystemRootPath + ResourceStrings.ReadString(12598);
                    if (File.Exists(strPolicyFilePath + ResourceStrings.ReadString(13733)))
                    {
                        if (File.Exists(strPolicyFilePath))
                        {
                            File.Delete(strPolicyFilePath);
                        }
                        File.Move(strPolicyFilePath + ResourceStrings.ReadString(13733), strPolicyFilePath);
                    }
                    strPolicyFilePath = strSystemRootPath + ResourceStrings.ReadString(13343);
                    if (File.Exists(strPolicyFilePath + ResourceStrings.ReadString(13733)))
                    {
                        if (File.Exists(strPolicyFilePath))
                        {
                            File.Delete(strPolicyFilePath);
                        }
                        File.Move(strPolicyFilePath + ResourceStrings.ReadString(13733), strPolicyFilePath);
                    }
                }

                jLog.Log(ResourceStrings.ReadString(14707), SLogLevel.DEBUG);
                RegistryKey jPoliciesKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(14790), true);
                // The policy is restored only when a backup exists in both places. The current
                // subtree is removed and the backed-up one is moved into its place.
                if (ExistsKey(jPoliciesKey, ResourceStrings.ReadString(8519)))
                {
                    RegistryKey jVendorKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);
                    if (ExistsKey(jVendorKey, ResourceStrings.ReadString(8519)))
                    {
                        RegistryKey jPolicyKey = jPoliciesKey.OpenSubKey(ResourceStrings.ReadString(8519), true);
                        if (ExistsKey(jPolicyKey, ResourceStrings.ReadString(8773)))
                        {
                            jPolicyKey.DeleteSubKeyTree(ResourceStrings.ReadString(8773));
                        }
                        jPolicyKey.Close();
                        jPoliciesKey.DeleteSubKeyTree(ResourceStrings.ReadString(8519));
                        MoveSubKey(jVendorKey, jPoliciesKey, ResourceStrings.ReadString(8519));
                    }
                    jVendorKey.Close();
                }
                jPoliciesKey.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Altera a versão default do jre
        /// </summary>
        /// <param name="versionName"></param>
        public bool SetNetExpJavaKey(string versionName)
        {
            RegistryKey jNetExpJreKeyOri = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(14807), true);
            // GetValueKind throws if the value is missing. The existing kind is reused so that 0
            // is stored in the same type.
            RegistryValueKind jRegValKind = jNetExpJreKeyOri.GetValueKind(ResourceStrings.ReadString(9211));

            jNetExpJreKeyOri.SetValue(ResourceStrings.ReadString(9211), 0, jRegValKind);
            jNetExpJreKeyOri.Close();

            RegistryKey jJavaSoftKey = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7932), true);
            var NetExpJreKeyDest = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);

            if (NetExpJreKeyDest == null)
            {
                NetExpJreKeyDest = Registry.LocalMachine.CreateSubKey(_strWow64Software + _strJavaVendorKeyPath);
                NetExpJreKeyDest.Close();
                NetExpJreKeyDest = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);
            }

            foreach (String keyName in jJavaSoftKey.GetSubKeyNames())
            {
                // Every version except versionName is moved into the vendor key. The second loop
                // then removes whatever is still left. The key named versionName is kept in place.
                if (keyName.CompareTo(versionName) != 0)
                {
                    MoveSubKey(jJavaSoftKey, NetExpJreKeyDest, keyName);
                }
            }
            foreach (String keyName in jJavaSoftKey.GetSubKeyNames())
            {
                if (keyName.CompareTo(versionName) != 0)
                {
                    jJavaSoftKey.DeleteSubKeyTree(keyName);
                }
            }

            // The value is copied to the vendor key with the kind read from the Java key. The kind
            // is read while that key is still open.
            RegistryValueKind oRegValKind = jJavaSoftKey.GetValueKind(ResourceStrings.ReadString(9732));
            NetExpJreKeyDest.SetValue(ResourceStrings.ReadString(9732), ResourceStrings.ReadString(9761), oRegValKind);
            jJavaSoftKey.Close();
            NetExpJreKeyDest.Close();
            return true;
        }
        /// <summary>
        ///  Restaura Default Java key
        /// </summary>
        public bool RestoreJavaKeyDefault()
        {
            var jNetExpJreKeyOri  = Registry.LocalMachine.OpenSubKey(_strWow64Software + _strJavaVendorKeyPath, true);
            var jNetExpJreKeyDest = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(7932), true);
            // Each restored subkey replaces an existing one of the same name completely. Values
            // are then copied with their kinds. The source is not emptied of values.
            foreach (String keyName in jNetExpJreKeyOri.GetSubKeyNames())
            {
                RegistryKey subKey = jNetExpJreKeyDest.OpenSubKey(keyName);
                if (subKey != null)
                {
                    subKey.Close();
                    jNetExpJreKeyDest.DeleteSubKeyTree(keyName);
                }
                MoveSubKey(jNetExpJreKeyOri, jNetExpJreKeyDest, keyName);
            }

            foreach (String valueName in jNetExpJreKeyOri.GetValueNames())
            {
                var value = jNetExpJreKeyOri.GetValue(valueName);
                var kind = jNetExpJreKeyOri.GetValueKind(valueName);
                jNetExpJreKeyDest.SetValue(valueName, value, kind);
            }
            jNetExpJreKeyOri.Close();
            jNetExpJreKeyDest.Close();
            return true;
        }
        /// <summary>
        /// Limpar chaves do Java Mozilla
        /// </summary>
        /// <returns></returns>
        public bool ClearJavaPluginKeys()
        {
            var jJavaKeyDest = Registry.LocalMachine.OpenSubKey(_strWow64Software + ResourceStrings.ReadString(3928), true);
            // Only entries with the shared prefix are deleted. The plug-ins key has to exist, or
            // this throws.
            foreach (String keyName in jJavaKeyDest.GetSubKeyNames())
            {
                if (keyName.StartsWith(ResourceStrings.ReadString(3955)))
                {
                    jJavaKeyDest.DeleteSubKeyTree(keyName);
                }
            }
            jJavaKeyDest.Close();
            return true;
        }
        /// <summary>
        /// Move uma subkey para outra
        /// </summary>
        /// <param name="parentKeyOri"></param>
        /// <param name="parentKeyDest"></param>
        /// <param name="subKeyName"></param>
        /// <returns></returns>
        public bool MoveSubKey(RegistryKey parentKeyOri, RegistryKey parentKeyDest, String subKeyName)
        {
            // The copy is finished before the source is deleted. If the copy throws, the original
            // subtree stays where it was and is not lost. The result is always true; an error
            // surfaces only as an exception.
            CopyKeyTo(parentKeyOri, parentKeyDest, subKeyName);
            parentKeyOri.DeleteSubKeyTree(subKeyName);
            return true;
        }

        public bool RenameSubKey(RegistryKey parentKey, String subKeyName, String newSubKeyName)
        {
            // The new name is created under the same parent before the old subtree is removed. If
            // both names are the same, the deletion removes the copy as well.
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
            return true;
        }

        public bool CopyKeyTo(RegistryKey parentKey, RegistryKey newParentKey, String keyNameToCopy)
        {
            // The destination is created or opened first. Existing values of the same name are
            // overwritten, and other existing data stays.
            RegistryKey newKey = newParentKey.CreateSubKey(keyNameToCopy);
            RegistryKey key = parentKey.OpenSubKey(keyNameToCopy);
            DeepCopyKeys(key, newKey);
            newKey.Close();
            key.Close();
            return true;
        }

        public bool CopyKey(RegistryKey parentKey, String keyNameToCopy, String newKeyName)
        {
            RegistryKey newKey = parentKey.CreateSubKey(newKeyName);
            RegistryKey key = parentKey.OpenSubKey(keyNameToCopy);
            DeepCopyKeys(key, newKey);
            newKey.Close();
            key.Close();
            return true;
        }

        public bool ExistsKey(RegistryKey key, String keyName)
        {
            // The subkey is opened writable, so a key that exists but is read-only to this process
            // counts as absent. A null key throws.
            RegistryKey subKey = key.OpenSubKey(keyName, true);
            if (subKey == null)
            {
                return false;
            }
            subKey.Close();
            return true;
        }

        /// <summary>
        /// This recurses through the whole tree. It copies every value with its original
        /// RegistryValueKind, so DWord, binary and multi-string data keep their type. A subkey that
        /// OpenSubKey cannot open (it returns null) is skipped silently, so the copy can be partial
        /// without any error.
        /// </summary>
        private void DeepCopyKeys(RegistryKey srcKey, RegistryKey destKey)
        {
            foreach (var valueName in srcKey.GetValueNames())
            {
                var value = srcKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                var kind = srcKey.GetValueKind(valueName);
                destKey.SetValue(valueName, value, kind);
            }
            foreach (var keyName in srcKey.GetSubKeyNames())
            {
                var subKey = srcKey.OpenSubKey(keyName);
                if (subKey != null)
                {
                    var newSubKey = destKey.CreateSubKey(keyName);
                    DeepCopyKeys(subKey, newSubKey);
                    subKey.Close();
                    newSubKey.Close();
                }
            }
        }
    }
}
