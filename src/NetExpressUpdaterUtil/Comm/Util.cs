using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace NetExpressUpdaterUtil.Comm
{
    /// <summary>
    /// Troca de objetos pelos sockets: 4 bytes com o tamanho (BitConverter) seguidos do objeto serializado.
    /// </summary>
    public class Util
    {
        public static Object ReceberObjeto(Stream stream)
        {
            Byte[] arrayByteSize = Ler(stream, 4);
            // The length uses BitConverter, so both ends must share byte order. A negative length
            // makes the allocation throw. Zero reads nothing and deserialization then fails.
            Byte[] arrayByteStream = Ler(stream, BitConverter.ToInt32(arrayByteSize, 0));

            using (MemoryStream memoryStream = new MemoryStream(arrayByteStream))
                return new BinaryFormatter().Deserialize(memoryStream);
        }

        public static void EnviarObjeto(Stream stream, Object obj)
        {
            Byte[] arrayByteStream = ObjectToByteArray(obj);
            Byte[] arrayByteSize = BitConverter.GetBytes(arrayByteStream.Length);

            stream.Write(arrayByteSize, 0, 4);
            stream.Write(arrayByteStream, 0, arrayByteStream.Length);
            // Flush pushes buffered bytes out now, so the peer can read the whole message.
            stream.Flush();
        }

        public static Byte[] ObjectToByteArray(Object obj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(memoryStream, obj);
                return memoryStream.ToArray();
            }
        }

        public static Boolean IsWinVistaOrHigher()
        {
            OperatingSystem os = Environment.OSVersion;
            // Only the NT platform with major version 6 or later passes. For example, 6.1 and 10.0
            // give true, and 5.1 gives false.
            return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
        }

        private static Byte[] Ler(Stream stream, Int32 tamanho)
        {
            Byte[] buffer = new Byte[tamanho];
            Int32 lido = 0;
            while (lido < tamanho)
            {
                // Read may return fewer bytes than requested, so the loop repeats until the count
                // is met. A return of 0 means the stream ended early.
                Int32 n = stream.Read(buffer, lido, tamanho - lido);
                if (n <= 0)
                    throw new EndOfStreamException();
                lido += n;
            }
            return buffer;
        }

        /// <summary>
        /// Remove a marca de arquivo baixado da internet (fluxo alternativo Zone.Identifier).
        /// </summary>
        public class FileUnblocker
        {
            [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern Boolean DeleteFile(String name);

            public Boolean Unblock(String caminho)
            {
                // The ':' suffix names the alternate data stream, so only that stream is deleted.
                // The result is false when it is absent or cannot be removed.
                return DeleteFile(caminho + ":Zone.Identifier");
            }
        }
    }
}
