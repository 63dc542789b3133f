/*
 * Encrypts a byte array with AES by writing it through a CryptoStream into a MemoryStream and
 * returns the ciphertext; the caller supplies the key and may supply the IV.
 */
namespace Keystone.Utilities.Encryption
{
    using System.IO;
    using System.Security.Cryptography;

    public static class Aes
    {
        #region Public Methods and Operators

        /// <summary>
        /// Encrypts the message with AES-128.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="msg">
        /// The msg.
        /// </param>
        /// <param name="iv">
        /// The iv.
        /// </param>
        public static byte[] Aes128(byte[] key, byte[] msg, byte[] iv = null)
        {
            // A null iv is replaced by a new 16-byte array, the AES block size.
            if (iv==null)
                iv = new byte[16];
            var cipher = new AesManaged();
            cipher.Key = key;
            cipher.IV = iv;

            using (cipher)
            {
                ICryptoTransform ctTransform = cipher.CreateEncryptor(cipher.Key, cipher.IV);
                using (var msStream = new MemoryStream())
                {
                    using (var csStream = new CryptoStream(msStream, ctTransform, CryptoStreamMode.Write))
                    {
                        if (msg != null)
                            csStream.Write(msg, 0, msg.Length);
                        // FlushFinalBlock writes the padded last block before ToArray reads the
                        // stream. AesManaged pads with PKCS7 by default, so a 20-byte msg gives 32
                        // bytes and a null msg still gives one 16-byte block.
                        csStream.FlushFinalBlock();
                        return msStream.ToArray();
                    }
                }
            }

        }

        #endregion
    }
}
