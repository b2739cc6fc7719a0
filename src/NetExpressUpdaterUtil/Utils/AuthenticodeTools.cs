using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace NetExpressUpdaterUtil.Utils
{
    /// <summary>
    /// Verificação Authenticode do Windows (WinVerifyTrust). Onde essa API não existe, IsTrusted lança exceção.
    /// </summary>
    public class AuthenticodeTools
    {
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            /// <summary>
            /// StructSize must equal the marshaled size, because the API reads it to tell the
            /// structure layout.
            /// </summary>
            public UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustFileInfo));
            public String FilePath;
            public IntPtr File = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustData
        {
            public UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SIPClientData = IntPtr.Zero;
            public UInt32 UIChoice = 2;          // WTD_UI_NONE
            public UInt32 RevocationChecks = 0;  // WTD_REVOKE_NONE
            public UInt32 UnionChoice = 1;       // WTD_CHOICE_FILE
            public IntPtr FileInfo;
            public UInt32 StateAction = 0;       // WTD_STATEACTION_IGNORE
            public IntPtr StateData = IntPtr.Zero;
            public String URLReference = null;
            public UInt32 ProvFlags = 0;
            public UInt32 UIContext = 0;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, WinTrustData data);

        public static Boolean IsTrusted(String caminho)
        {
            WinTrustFileInfo arquivo = new WinTrustFileInfo { FilePath = caminho };
            IntPtr ptrArquivo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // The file info is copied into unmanaged memory because WinTrustData refers to it only
            // by pointer.
            Marshal.StructureToPtr(arquivo, ptrArquivo, false);
            try
            {
                WinTrustData dados = new WinTrustData { FileInfo = ptrArquivo };
                // IntPtr(-1) tells WinVerifyTrust there is no interactive window. Only a return of
                // 0 counts as trusted, and any error code gives false.
                return WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, dados) == 0;
            }
            finally
            {
                // DestroyStructure frees the FilePath string that StructureToPtr allocated. Only
                // after that is the block itself freed.
                Marshal.DestroyStructure(ptrArquivo, typeof(WinTrustFileInfo));
                Marshal.FreeCoTaskMem(ptrArquivo);
            }
        }

        /// <summary>
        /// Se o certificado que assinou o arquivo é da organização (O=) informada.
        /// </summary>
        public static Boolean IsEditor(String caminho, String organizacao)
        {
            // CreateFromSignedFile throws when the file carries no signature, so unsigned files
            // raise an exception instead of returning false.
            X509Certificate2 certificado = new X509Certificate2(X509Certificate.CreateFromSignedFile(caminho));
            // Format(true) puts each name part on its own line. The test is therefore an exact,
            // case-sensitive match on a whole "O=" line.
            return certificado.SubjectName.Format(true).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Contains("O=" + organizacao);
        }
    }
}
