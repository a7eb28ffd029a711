using System;
using System.Security.Cryptography;
using System.Text;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Types;

namespace Evvovik.Melretra.SidexisPlugin.Cryptography
{
    /// <summary>
    /// EncryptionHelper provides encrypting of user passwords
    /// </summary>
    public class EncryptionHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EncryptionHelper));

        /// <summary>
        /// Encrypts the specified string.
        /// </summary>
        /// <param name="userId">userId used as PasswordDheviation.</param>
        /// <param name="payload">value to encrypt.</param>
        /// <returns>Encrypted Base64 string</returns>
        public string Encrypt(string userId, string payload)
        {
            try
            {
                string guid = Guid.NewGuid().ToString(); //get a random key

                string prefix = Guid.NewGuid().ToString(); //get a random prefix

                //Encrypt String
                var tdes = new TripleDESCryptoServiceProvider { Key = this.ConvertToByte(guid), Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
                ICryptoTransform crypt = tdes.CreateEncryptor();
                byte[] plain = Encoding.Unicode.GetBytes(prefix + payload);
                byte[] cipher = crypt.TransformFinalBlock(plain, 0, plain.Length);

                //final Base64String
                return Convert.ToBase64String(cipher) + guid + this.PasswordDeviation(userId, guid);
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
                return null;
            }
        }

        /// <summary>
        /// Generates password deviation for payload.
        /// </summary>
        /// <param name="o">The userId.</param>
        /// <param name="v">The second part of the password.</param>
        private string PasswordDeviation(string o, string v)
        {
            return null;
        }

        /// <summary>
        /// Converts to byte.
        /// </summary>
        /// <param name="src">The source.</param>
        private byte[] ConvertToByte(string src)
        {
            return null;
        }

        /// <summary>
        /// Generates the unique deviation.
        /// </summary>
        private byte[] UniqueDeviation()
        {
            return null;
        }
    }
}
