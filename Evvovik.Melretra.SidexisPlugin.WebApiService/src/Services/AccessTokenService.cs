/*
 * Keeps an in-memory list of issued access tokens. Creating one builds a container with a random
 * nonce, hashes its JSON with SHA-256 to form the token string, and stores it. Validating looks
 * the string up and drops it if its lifetime has passed, and revoking removes it. A background
 * thread started in the constructor sweeps the list about every five seconds and revokes expired
 * entries. Request callers and the sweeper share the list, so every read and write of it locks on
 * the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using log4net;

using Newtonsoft.Json;

using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  public class AccessTokenService : IAccessTokenService
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(AccessTokenService));

    private Thread _tokenRevokeThread;
    /// <summary>
    /// Its token is handed to the sweep thread, and cancelling it wakes the thread's wait and lets
    /// the loop end.
    /// </summary>
    private CancellationTokenSource _ctsTokenRevokeThread;

    /// <summary>
    /// Shared by request threads and the cleanup thread; access is guarded by locking the list.
    /// </summary>
    private readonly List<AccessTokenContainer> _validTokenContainers = new List<AccessTokenContainer>();

    public AccessTokenService()
    {
      _ctsTokenRevokeThread = new CancellationTokenSource();
      // A background thread does not keep the process alive at shutdown.
      _tokenRevokeThread = new Thread(TokenRevokeThread)
      {
        IsBackground = true,
        Priority = ThreadPriority.Lowest
      };
      _tokenRevokeThread.Start(_ctsTokenRevokeThread.Token);
    }

    #region IAccessTokenService

    public AccessTokenContainer CreateAccessToken(string user, string[] apiPermissions, string sidexisClientUid = null, string sidexisServerUid = null)
    {
      if (string.IsNullOrEmpty(user))
      {
        Log.Error("No user specified - cannot create access token");
        return null;
      }

      Log.Info($"Creating access token for {user}");

      // Expires is read as seconds via TimeSpan.FromSeconds, so 3600 gives one hour; Created uses
      // local time to match the DateTime.Now checks.
      var tokenContainer = new AccessTokenContainer
      {
        User = user,
        SidexisClientUid = sidexisClientUid,
        SidexisServerUid = sidexisServerUid,
        Expires = 3600,
        Created = DateTime.Now,
        ApiPermissions = apiPermissions,
        Nonce = CreateSecureNonce()
      };

      // Serialize container
      var tokenData = JsonConvert.SerializeObject(tokenContainer);

      // Hash the token data
      using (var hashAlg = SHA256.Create())
      {
        var tokenDataBytes = Encoding.UTF8.GetBytes(tokenData);
        var hashData = hashAlg.ComputeHash(tokenDataBytes);
        // SHA-256 always yields 32 bytes, so the token is a 44-character Base64 string; the nonce
        // makes otherwise identical containers hash differently.
        tokenContainer.AccessToken = Convert.ToBase64String(hashData);
      }

      lock (_validTokenContainers)
      {
        _validTokenContainers.Add(tokenContainer);
      }

      return tokenContainer;
    }

    public AccessTokenContainer ValidateAccessToken(string accessToken)
    {
      AccessTokenContainer foundToken;
      lock (_validTokenContainers)
      {
        foundToken = _validTokenContainers.FirstOrDefault(container => container.AccessToken == accessToken);
      }

      if (foundToken == null)
      {
        Log.Error("Access token not found");
        return null;
      }

      // This access token is not valid when it has expired
      if (foundToken.Created + TimeSpan.FromSeconds(foundToken.Expires) < DateTime.Now)
      {
        // For example, a token created at 10:00:00 is accepted through 11:00:00 and rejected
        // afterwards; it is removed now instead of waiting for the next sweep.
        Log.Warn("This access token has expired. Revoking access...");
        RevokeAccessToken(accessToken);
        return null;
      }

      return foundToken;
    }

    public void RevokeAccessToken(string accessToken)
    {
      Log.Info("Revoking access token");
      lock (_validTokenContainers)
      {
        var foundToken = _validTokenContainers.FirstOrDefault(container => container.AccessToken == accessToken);
        if (foundToken != null)
        {
          _validTokenContainers.Remove(foundToken);
        }
      }
    }

    #endregion

    private static int CreateSecureNonce()
    {
      var nonceBytes = new byte[4];
      using (var rng = RandomNumberGenerator.Create())
      {
        rng.GetBytes(nonceBytes);
      }
      // The mask clears the sign bit, keeping the nonce in 0..int.MaxValue; bytes reading as -5
      // (0xFFFFFFFB) become 2147483643.
      return BitConverter.ToInt32(nonceBytes, 0) & int.MaxValue;
    }

    #region Thread job methods

    /// <summary>
    /// This method runs in a separate thread, 
    /// and revokes expired tokens
    /// </summary>
    private void TokenRevokeThread(object param)
    {
      // The constructor passes the cancellation token boxed as object.
      CancellationToken ct = (CancellationToken)param;

      Log.Info("Access Token cleanup service is running.");

      while (!ct.IsCancellationRequested)
      {
        // will wait/block for 5 seconds until signalled/unblocked or canceled
        ct.WaitHandle.WaitOne(5000);

        try
        {
          var expiredTokenContainers = new List<AccessTokenContainer>();

          // Check for expired access tokens.
          lock (_validTokenContainers)
          {
            // Expired entries are only collected here, because removing them inside this foreach
            // would change the list during enumeration and throw.
            foreach (var tokenContainer in _validTokenContainers)
            {
              if (tokenContainer.Created + TimeSpan.FromSeconds(tokenContainer.Expires) < DateTime.Now)
              {
                Log.Info($"Access token for {tokenContainer.User} has expired.");
                expiredTokenContainers.Add(tokenContainer);
              }
            }
          }

          if (expiredTokenContainers.Count > 0)
          {
            expiredTokenContainers.ForEach(container => RevokeAccessToken(container.AccessToken));
          }
        }
        catch (Exception ex)
        {
          // Catching here keeps the sweeper running, since an unhandled exception on this thread
          // would end the process.
          Log.Error("Access token cleanup thread encountered an exception", ex);
        }
      }

      Log.Info("Access Token cleanup service is ending.");
    }

    #endregion
  }
}
