// Stand-in for System.Management (WMI), used where WMI is absent (Mono's own throws
// NotImplementedException). Only what the program calls: ChangeStartMode on a
// Win32_Service.Name='...' path, which sets that service's Start value under
// HKLM\SYSTEM\CurrentControlSet\services (Boot 0, System 1, Automatic 2, Manual 3, Disabled 4).
using System;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementPath
    {
        public ManagementPath(String path)
        {
            Path = path;
        }

        public String Path { get; private set; }
    }

    public class ManagementObject
    {
        private static readonly String[] _modos = { "Boot", "System", "Automatic", "Manual", "Disabled" };

        private readonly ManagementPath _path;

        public ManagementObject(ManagementPath path)
        {
            _path = path;
        }

        public Object InvokeMethod(String methodName, Object[] args)
        {
            if (methodName != "ChangeStartMode")
                throw new NotSupportedException(methodName);

            String servico = _path.Path.Split('\'')[1];
            using (RegistryKey chave = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + servico, true))
            {
                chave.SetValue("Start", Array.IndexOf(_modos, (String)args[0]), RegistryValueKind.DWord);
            }
            return 0u;
        }
    }
}
