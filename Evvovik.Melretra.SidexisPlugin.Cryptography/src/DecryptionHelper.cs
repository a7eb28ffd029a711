/*
 * Decodes a Base64 password and decrypts it by passing the bytes and a key array to
 * PrilezaCryptoHelper.decryptAdPassword. The helper's string is returned unchanged.
 */
using System;
using PelrelinAsset.PRILEZACryptograhpy;
using log4net;

namespace Evvovik.Melretra.SidexisPlugin.Cryptography
{
  public class DecryptionHelper
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(DecryptionHelper));

    public string Decrypt(string userId, string password)
    {
      return this.Decrypt_Prileza_SSO(userId, password);
    }

    private string Decrypt_Prileza_SSO(string userId, string password)
    {
      byte[] invalidKey = this.GetInvalidKey();
      byte[] adPasswordEnc = this.GetAdPasswordEnc(password);
      return new PrilezaCryptoHelper().decryptAdPassword(adPasswordEnc, invalidKey);
    }

    /// <summary>
    /// Convert.FromBase64String throws FormatException on text that is not valid Base64, so such
    /// input never reaches the crypto helper.
    /// </summary>
    private byte[] GetAdPasswordEnc(string encryptedPassword) => Convert.FromBase64String(encryptedPassword);

    private byte[] GetInvalidKey() => new byte[16];
  }
}
