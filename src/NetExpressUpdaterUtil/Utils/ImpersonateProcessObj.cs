using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace NetExpressUpdaterUtil.Utils
{
    /// <summary>
    /// Personifica o usuário logado (dono do processo explorer) até o Dispose.
    /// Sem processo desse usuário, não personifica ninguém.
    /// </summary>
    public class ImpersonateProcessObj : IDisposable
    {
        private const UInt32 TOKEN_DUPLICATE = 0x0002;
        private const UInt32 TOKEN_IMPERSONATE = 0x0004;
        private const UInt32 TOKEN_QUERY = 0x0008;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Boolean OpenProcessToken(IntPtr processHandle, UInt32 desiredAccess, out IntPtr tokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr handle);

        private WindowsImpersonationContext _contexto = null;

        public ImpersonateProcessObj()
        {
            // Only the first explorer whose token opens is used. With several users logged on, the
            // choice follows process enumeration order.
            foreach (Process process in Process.GetProcessesByName("explorer"))
            {
                IntPtr token;
                if (OpenProcessToken(process.Handle, TOKEN_DUPLICATE | TOKEN_IMPERSONATE | TOKEN_QUERY, out token))
                {
                    // WindowsIdentity duplicates the token, so the original handle is closed right
                    // after, and impersonation lasts until Dispose.
                    using (WindowsIdentity identity = new WindowsIdentity(token))
                        _contexto = identity.Impersonate();
                    CloseHandle(token);
                    break;
                }
            }
        }

        public void Dispose()
        {
            if (_contexto != null)
            {
                _contexto.Undo();
                _contexto = null;
            }
        }
    }
}
