/*
 * A configuration provider that encrypts and decrypts configuration sections with a Triple DES
 * transform. Initialize builds the shared cryptoProvider, so it has to run before Encrypt or
 * Decrypt can work. Encrypt encodes the node's OuterXml as UTF-16, encrypts the bytes and stores
 * Encoder's text form of them in an EncryptedData element. Decrypt reverses these steps and parses
 * the decrypted text back into an XML node. Both methods log any exception and return the node
 * they were given.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Types;
using Encoder = Evvovik.Melretra.SidexisPlugin.Types.Encoder;

namespace Evvovik.Melretra.SidexisPlugin.Cryptography
{
    /// <summary>
    /// Sensor database password encryption provider
    /// </summary>
    public class SensorPluginProtectedConfigurationProvider : ProtectedConfigurationProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SensorPluginProtectedConfigurationProvider));
        /// <summary>
        /// Set once in Initialize and shared by every Encrypt and Decrypt call; it stays null until
        /// Initialize has run.
        /// </summary>
        private TripleDESCryptoServiceProvider cryptoProvider;

        /// <summary>
        /// init method
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            this.cryptoProvider = new TripleDESCryptoServiceProvider { Key = this.UniqueDeviation() };
            ProtectedConfigurationSection pSection;
            // When no protectedData section can be found, initialization ends here and the
            // base-directory step below is skipped.
            if ((pSection = ConfigurationManager.GetSection("protectedData") as ProtectedConfigurationSection) == null)
            {
                return;
            }

            var compilationSection = "compilation";
            // Both arguments are passed by reference, so this call may replace the section or the
            // section name.
            RuntimeEnvironment.EnsureBaseDirInConfigSectionIsSet(ref pSection, ref compilationSection);
        }

        /// <summary>
        /// encryption method
        /// </summary>
        public override XmlNode Encrypt(XmlNode node)
        {
            try
            {
                //Encrypt String
                var plain = Encoding.Unicode.GetBytes(node.OuterXml);
                ICryptoTransform crypt = this.cryptoProvider.CreateEncryptor();
                byte[] cipher = crypt.TransformFinalBlock(plain, 0, plain.Length);

                var document = new XmlDocument();
                XmlNode cipherNode = document.CreateNode(XmlNodeType.Element, "EncryptedData", null);
                // Encoder turns the cipher bytes into text that can be stored as InnerText;
                // Decrypt reads it back with Encoder.ToByteArray.
                cipherNode.InnerText = Encoder.ToString(cipher);

                document.AppendChild(cipherNode);
                return document.DocumentElement;
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
                // On failure the caller gets back the original unencrypted node instead of an
                // exception.
                return node;
            }
        }

        /// <summary>
        /// decryption method
        /// </summary>
        public override XmlNode Decrypt(XmlNode encryptedNode)
        {
            try
            {
                //Decrypt String
                byte[] cipher = Encoder.ToByteArray(encryptedNode.InnerText);
                ICryptoTransform crypt = this.cryptoProvider.CreateDecryptor();
                byte[] plain = crypt.TransformFinalBlock(cipher, 0, cipher.Length);

                //remove double byte encoding and null characters
                string result = Encoding.Unicode.GetString(plain).Trim(new char[] { '\0' });

                // With a null resolver, external resources referenced by the decrypted XML are not
                // fetched while it is parsed.
                var document = new XmlDocument { XmlResolver = null };

                document.LoadXml(result);

                //happens on change of the value in config to non encrypted, backup of the old encrypted value is performed in plugin executer
                if (document.DocumentElement.Name == "melretra.dash.database")
                {
                    Log.Warn("Configuration settings were changed to not-encrypted.");
                    // Returns the node that follows the encrypted one, which is null if nothing
                    // follows it.
                    return encryptedNode.NextSibling;
                }

                return document.DocumentElement;
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
                // As in Encrypt, the error is logged and the input node is returned unchanged, so
                // here it is still encrypted.
                return encryptedNode;
            }
        }

        /// <summary>
        /// generates key for payload
        /// </summary>
        private string GenerateUnspecificKey(string firstPart)
        {
            return null;
        }

        /// <summary>
        /// converts string of Base64 characters to binary
        /// </summary>
        private string GenerateSpecialKey(string b64props)
        {
            return null;
        }

        private byte[] UniqueDeviation()
        {
            return null;
        }
    }
}
