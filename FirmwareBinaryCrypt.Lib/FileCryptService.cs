/*
 * Compresses a file with Deflate and then encrypts it with AES-128 in CBC mode with PKCS7 padding,
 * and reverses that pipeline to decrypt. Both directions do their stream work inside a Task.Run
 * body. Both take their key and IV from GenerateKeyFromPassword, which derives them only from the
 * two class constants, so a file decrypts only with the same constants that encrypted it. Output
 * is written to the given directory, named after the source file without its extension plus a
 * suffix, and any existing file of that name is overwritten.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace FirmwareBinaryCrypt.Lib
{
    /// <summary>
    /// File Encrypt/Decrypt Service.
    /// </summary>
    public class FileCryptService
    {
        // Parameter
        const string CRYPT_KEY  = "<CRYPT_KEY>";
        /// <summary>
        /// SALT_KEY is UTF-8 encoded to form the salt, and changing either constant makes
        /// previously encrypted files undecryptable.
        /// </summary>
        const string SALT_KEY   = "<SALT_KEY>";
        /// <summary>
        /// The suffix replaces the extension: "fw.bin" encrypts to "fw_e", and decrypting "fw_e"
        /// yields "fw_d", so the original extension is not restored.
        /// </summary>
        const string ENCRYPTED_FILE_SUFFIX = "_e";
        const string DECRYPTED_FILE_SUFFIX = "_d";

        /// <summary>
        /// Encrypt File.
        /// </summary>
        /// <param name="sourceFilePath">used to encrypt input file path.</param>
        /// <param name="destinationDirectoryPath">used to encrypt output file path.</param>
        /// <returns>created encrypted file path.</returns>
        public static async Task<string> EncryptFile(string sourceFilePath, string destinationDirectoryPath)
        {
            // The input checks run before any output file is created, so a bad path leaves the
            // destination untouched. Because the method is async, the exception surfaces when the
            // returned task is awaited.
            if (!File.Exists(sourceFilePath))
            {
                throw new FileNotFoundException("sourceFilePath not exists.");
            }
            
            if (!Directory.Exists(destinationDirectoryPath))
            {
                throw new DirectoryNotFoundException("destinationDirectoryPath not exists.");
            }

            // This is assigned inside the lambda, and reading it after the await is valid because
            // the await completes only once the lambda has run.
            string outputFilePath = null;
            await Task.Run(() =>
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFilePath);
                outputFilePath = Path.Combine(destinationDirectoryPath, fileNameWithoutExtension + ENCRYPTED_FILE_SUFFIX);

                using (FileStream fsOutput = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
                {
                    using (AesManaged aesEncDec = new AesManaged())
                    {
                        aesEncDec.BlockSize = 128;
                        aesEncDec.KeySize = 128;
                        aesEncDec.Mode = CipherMode.CBC;
                        aesEncDec.Padding = PaddingMode.PKCS7;

                        // テキストパスワードから初期化ベクタとキー生成
                        var param = GenerateKeyFromPassword(aesEncDec.KeySize, aesEncDec.BlockSize);
                        aesEncDec.Key = param.Key;
                        aesEncDec.IV = param.Iv;

                        ICryptoTransform transform = aesEncDec.CreateEncryptor(aesEncDec.Key, aesEncDec.IV);
                        // Data flows from the input file through DeflateStream and CryptoStream to
                        // the output file. The nested usings dispose the innermost stream first,
                        // so Deflate flushes its last block into the CryptoStream before that
                        // stream writes the final padded block. Disposing in another order or
                        // skipping disposal would truncate the output.
                        using (CryptoStream csEncrypt = new CryptoStream(fsOutput, transform, CryptoStreamMode.Write))
                        {
                            using (DeflateStream defStream = new DeflateStream(csEncrypt, CompressionMode.Compress))
                            {
                                using (FileStream fsInput = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read))
                                {
                                    int bytesIn;
                                    byte[] buffer = new byte[4096];
                                    // The input is copied in 4096-byte chunks. Because of PKCS7
                                    // padding, even an empty source produces at least one 16-byte
                                    // encrypted block.
                                    while ((bytesIn = fsInput.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        defStream.Write(buffer, 0, bytesIn);
                                    }
                                }
                            }
                        }
                    }
                }
            });

            return outputFilePath;
        }

        /// <summary>
        /// Decrypt File.
        /// </summary>
        /// <param name="sourceFilePath">used to decrypt input file path.</param>
        /// <param name="destinationDirectoryPath">used to decrypt output file path.</param>
        /// <returns>created decrypted file path.</returns>
        public static async Task<string> DecryptFile(string sourceFilePath, string destinationDirectoryPath)
        {
            if (!File.Exists(sourceFilePath))
            {
                throw new FileNotFoundException("sourceFilePath not exists.");
            }

            if (!Directory.Exists(destinationDirectoryPath))
            {
                throw new DirectoryNotFoundException("destinationDirectoryPath not exists.");
            }

            string outputFilePath = null;
            await Task.Run(() =>
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFilePath);
                outputFilePath = Path.Combine(destinationDirectoryPath, fileNameWithoutExtension + DECRYPTED_FILE_SUFFIX);

                using (FileStream fsOutput = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
                {
                    using (FileStream fsInput = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (AesManaged aesEncDec = new AesManaged())
                        {
                            aesEncDec.BlockSize = 128;
                            aesEncDec.KeySize = 128;
                            aesEncDec.Mode = CipherMode.CBC;
                            aesEncDec.Padding = PaddingMode.PKCS7;

                            // テキストパスワードから共通鍵と初期化ベクタを生成
                            var key = GenerateKeyFromPassword(aesEncDec.KeySize, aesEncDec.BlockSize);
                            aesEncDec.Key = key.Key;
                            aesEncDec.IV = key.Iv;

                            ICryptoTransform transform = aesEncDec.CreateDecryptor(aesEncDec.Key, aesEncDec.IV);
                            // Decryption runs in the opposite order: the CryptoStream decrypts and
                            // strips the padding, then DeflateStream inflates the result. With the
                            // wrong constants or a corrupted input, reading throws, and the output
                            // file created above is left holding whatever was written up to that
                            // point.
                            using (CryptoStream csDecrypt = new CryptoStream(fsInput, transform, CryptoStreamMode.Read))
                            {
                                using (DeflateStream defStream = new DeflateStream(csDecrypt, CompressionMode.Decompress))
                                {
                                    int bytesIn;
                                    byte[] buffer = new byte[4096];
                                    while ((bytesIn = defStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        fsOutput.Write(buffer, 0, bytesIn);
                                    }
                                }
                            }
                        }
                    }
                }
            });

            return outputFilePath;
        }

        /// <summary>
        /// パスワードから共通鍵を生成
        /// </summary>
        internal static (byte[] Key, byte[] Iv) GenerateKeyFromPassword(int keySize, int blockSize)
        {
            byte[] saltBytes = Encoding.UTF8.GetBytes(SALT_KEY);
            // Rfc2898DeriveBytes applies PBKDF2 with 1000 iterations. Identical constants always
            // yield identical bytes, which is what lets the encrypt and decrypt calls agree.
            Rfc2898DeriveBytes pwGen = new Rfc2898DeriveBytes(CRYPT_KEY, saltBytes) { IterationCount = 1000 };
            // GetBytes continues a single output stream. With keySize 128 and blockSize 128, the
            // key is the first 16 derived bytes and the IV is the next 16, so swapping these two
            // calls changes both values.
            byte[] key = pwGen.GetBytes(keySize / 8);
            byte[] initializationVector = pwGen.GetBytes(blockSize / 8);
            return (key, initializationVector);
        }
    }
}
