// Stand-in for System.ServiceProcess.ServiceController, used where the Windows service manager
// is absent (Mono's own throws NotImplementedException). Only the members the program calls.
// The installed services are the subkeys of HKLM\SYSTEM\CurrentControlSet\services, where
// ServicoSeguranca also reads the Start value; a service starts Stopped and Start() runs it
// for the rest of this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        private static readonly HashSet<String> _emExecucao = new HashSet<String>(StringComparer.OrdinalIgnoreCase);

        public ServiceController(String name)
        {
            ServiceName = name;
        }

        public String ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get
            {
                lock (_emExecucao)
                    return _emExecucao.Contains(ServiceName) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public static ServiceController[] GetServices()
        {
            using (RegistryKey services = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services"))
            {
                if (services == null)
                    return new ServiceController[0];
                return services.GetSubKeyNames().Select(nome => new ServiceController(nome)).ToArray();
            }
        }

        public void Start()
        {
            lock (_emExecucao)
                _emExecucao.Add(ServiceName);
        }

        /// <summary>
        /// Nothing is held open here; the real controller releases its service handle.
        /// </summary>
        public void Dispose()
        {
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime limite = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > limite)
                    throw new TimeoutException();
                Thread.Sleep(100);
            }
        }
    }
}
