/*
 * Checks a signed file whose body is base64 text followed by "|" and a base64 RSA signature in its
 * last 4096 bytes. VerifyData finds the "|" and reads the signature, then has DecodeFile write the
 * decoded body to the output path. It hashes that output with SHA-256 and checks the hash against
 * the signature using an embedded RSA public key. The output file is written whenever a signature
 * is found, so it remains even when verification fails.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace DranoRen
{
    public class SigVerifier
    {
        /// <summary>
        /// Base64-decodes the first pos bytes of inputFile into outputFile in chunks of up to 4096
        /// bytes; because 4096 is a multiple of 4, each full chunk decodes on its own as long as
        /// the body has no whitespace.
        /// </summary>
        private static void DecodeFile(string inputFile, long pos, string outputFile)
        {
            // Counts input bytes consumed so far; pos - offsetNext is the part of the body still
            // to read.
            int offsetNext = 0;

            using (FileStream input = File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (FileStream output = File.Create(outputFile))
                {
                    Byte[] buffer = new Byte[4096];
                    int bytesRead;
                    
                    // Reads a full buffer while more than 4096 body bytes remain, otherwise only
                    // the remainder, so the separator and signature are never decoded. With pos
                    // 5000 it reads 4096, then 904, then a zero-length read returns 0 and the loop
                    // ends.
                    if (buffer.Length < pos - offsetNext)
                    {
                        bytesRead = input.Read(buffer, 0, buffer.Length);
                    }
                    else
                    {
                        bytesRead = input.Read(buffer, 0, (int)(pos - offsetNext));
                    }

                    while (bytesRead > 0 && (pos - offsetNext) >= 0)
                    {
                        offsetNext = offsetNext + bytesRead;
                        // A chunk that is not valid base64 throws FormatException, which reaches
                        // VerifyData's catch.
                        Byte[] bufferDecodificado = Convert.FromBase64String(Encoding.ASCII.GetString(buffer, 0, bytesRead));
                            
                        output.Write(bufferDecodificado, 0, bufferDecodificado.Length);

                        if (buffer.Length < pos - offsetNext)
                        {
                            bytesRead = input.Read(buffer, 0, buffer.Length);
                        }
                        else
                        {
                            bytesRead = input.Read(buffer, 0, (int)(pos - offsetNext));
                        }

                    }
                    output.Close();
                }
                input.Close();
            }
        }


        // Verifica um arquivo de dados usando a chave pública.
        public static bool VerifyData(string fileInputPath, string fileOutputPath)
        {
            FileStream inFile = null;
            bool result = false;

            // A path that contains ".sig" anywhere is accepted; any other path returns false
            // without opening the file.
            if (fileInputPath.Contains(".sig") == false)
            {
                return false;
            }

            // using just for clean variable
            using (RSACryptoServiceProvider publicRsa = new RSACryptoServiceProvider())
            {
                try
                {
                    publicRsa.FromXmlString("<RSAKeyValue><Modulus>pHXBKIz9n3Gvqa3UEKNJ81zvOf5/rPiIeck4rm85wSu0PoNUyHv7H8AuRi71uqGf0rBYscttOo7HAJ71rWrnNfA3gKmfkVkn0K99mQccbt7wjrU+Jz/tR7XKAxSSteaFJzuEPsHuCXbQxPVxWsvoO5R0AZS3dHVFxQWzNlbUsXDwZJR+RgQFU0ALQClTblV6deTUkeabh94lSDpmmYZ5C1Bmt84R3S3nD9bSe7NbU2jDRB4WdLU3Ccsz59ubKYxLDAIYpW+GAyo+r7atKNOeY8JTYJ9cTsAoaQSxH8Wny6sMejjfP73/Or5m9DuDwZFz9E0Vqx9uKq1FcoWPpY0Y0Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                    inFile = new System.IO.FileStream(fileInputPath, System.IO.FileMode.Open, FileAccess.Read);

                    FileInfo file = new FileInfo(fileInputPath);

                    // Only the last 4096 bytes are searched for the separator.
                    if (file.Length > 4096)
                    {
                        inFile.Seek(-4096, SeekOrigin.End);
                    }

                    String sig = "";
                    // pos starts at the offset of the first byte scanned, so after the loop it
                    // holds the offset of the "|". A 10000-byte file with "|" at 9600 starts at
                    // 5904 and is incremented 3696 times.
                    long pos = file.Length > 4096 ? (file.Length - 4096) : 0;

                    bool lendoAssinatura = false;
                    int byteLido = inFile.ReadByte();
                    while (byteLido != -1)
                    {
                        char caractere = Convert.ToChar(byteLido);
                        if (caractere == '|')
                        {
                            // The first "|" switches from counting body bytes to collecting
                            // signature characters.
                            if (!lendoAssinatura)
                            {
                                lendoAssinatura = true;
                                byteLido = inFile.ReadByte();
                                continue;
                            }
                            else
                            {
                                // A second "|" clears the signature, so the file counts as
                                // unsigned and result stays false.
                                sig = "";
                                break;
                            }
                        }

                        if (lendoAssinatura)
                        {
                            sig += caractere.ToString();
                        }
                        else
                        {
                            pos++;
                        }
                        byteLido = inFile.ReadByte();
                    }
                    inFile.Close();

                    // An empty sig also covers a tail with no "|" at all.
                    if (sig != "")
                    {
                        //Decodificando a Assinatura
                        byte[] rgbSignature = Convert.FromBase64String(sig);

                        //Decodificando o arquivo
                        DecodeFile(fileInputPath, pos, fileOutputPath);

                        //Extraindo o Hash do Arquivo Decodificado
                        SHA256Managed hash = new SHA256Managed();
                        // The hash covers the decoded body, not the base64 text. It is checked
                        // with PKCS#1 v1.5 padding under the SHA-256 OID.
                        inFile = new System.IO.FileStream(fileOutputPath, FileMode.Open, FileAccess.Read);
                        Byte[] hashValue = hash.ComputeHash(inFile);
                        inFile.Close();

                        //Verificando a Assinatura no Hash do Arquivo Decodificado
                        result = publicRsa.VerifyHash(hashValue, CryptoConfig.MapNameToOID("SHA256"),
                                                        rgbSignature);
                    }

                }
                catch (Exception e)
                {
                    // Any failure, such as a missing file or bad base64, is written to the
                    // console, and result stays false.
                    if (inFile != null) inFile.Close();
                    Console.WriteLine(e.Message);

                }
                finally
                {
                    // Keeps the imported key from being stored in the CSP key container.
                    publicRsa.PersistKeyInCsp = false;
                }
                
            }

            return result;

        }
    }
}
