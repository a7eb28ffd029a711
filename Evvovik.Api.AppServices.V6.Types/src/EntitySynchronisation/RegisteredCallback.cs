namespace Evvovik.Api.AppServices.V6.Types.EntitySynchronisation
{
    using System;

    /// <summary>
    /// Contains all the information about a registered callback an client has registered for synchronisation.
    /// </summary>
    public class RegisteredCallback
    {
        /// <summary>
        /// Creates a new instance of <see cref="RegisteredCallback"/>.
        /// </summary>
        public RegisteredCallback()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="RegisteredCallback"/>.
        /// </summary>
        /// <param name="guid">The guid of the registration.</param>
        /// <param name="callbackUrl">The callback url of the client sync process.</param>
        /// <param name="registeredTypes">The types registered for synchronisation.</param>
        /// <param name="sendEmptyNotificationAsHeartbeat">A flag indicating whether empty notifications are to be sent as a heartbeat.</param>
        /// <param name="retentionTimeInMinutes">The retention time in minutes the api should remember the client and queue notifications for.</param>
        /// <param name="notificationIntervalInMsec">The notification interval in msec.</param>
        /// <param name="maxQueueLength">The maximum number of changesets packed into one <see cref="EntityNotification"/>.</param>
        /// <param name="authenticationMethod">The authentication method to be applied for securing callbacks.</param>
        /// <param name="securedAuthenticationCredentials">The credentials aka password to apply for the authentication process.</param>
        public RegisteredCallback(Guid guid, string callbackUrl, string[] registeredTypes, bool sendEmptyNotificationAsHeartbeat, int? retentionTimeInMinutes, int? notificationIntervalInMsec, int? maxQueueLength, CallbackAuthenticationMethod authenticationMethod = CallbackAuthenticationMethod.None, string securedAuthenticationCredentials = null)
        {
            // Null values fall back to 60 minutes, 3000 ms and 64 entries, then are clamped. For
            // example, retention 0 becomes 1, interval 50 becomes 100 and a queue length of 5000
            // becomes 1024.
            this.Guid = guid;
            this.RegisteredTypes = registeredTypes;
            this.CallbackUrl = callbackUrl;
            this.SendEmptyNotificationAsHeartbeat = sendEmptyNotificationAsHeartbeat;
            // The floor of 1 keeps a client remembered for at least a minute, even if the request
            // asks for zero or a negative value.
            this.RetentionTimeInMinutes = Math.Max(1, retentionTimeInMinutes ?? 60);
            // The floor of 100 ms limits how often callbacks can fire. A request for 10 ms yields
            // 100.
            this.NotificationIntervalInMsec = Math.Max(100, notificationIntervalInMsec ?? 3000);
            // Only an upper bound is applied, so zero or negative queue lengths pass through
            // unchanged.
            this.BufferSize = Math.Min(1024, maxQueueLength ?? 64);
            // UTC is used so that timestamps compare consistently with other UTC times such as
            // LastSyncAttempt.
            this.RegistrationTimestamp = DateTime.UtcNow;
            // A new registration starts alive. The parameterless constructor leaves this false and
            // the interval at 0.
            this.KeepAlive = true;
            this.AuthenticationMethod = authenticationMethod;
            this.SecuredAuthenticationCredentials = securedAuthenticationCredentials;
        }

        /// <summary>
        /// Gets or sets the registration guid.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the types the client has registered for synchronisation.
        /// </summary>
        public string[] RegisteredTypes { get; set; }

        /// <summary>
        /// Gets or sets the callback url the client has sent. The API will call callbacks at this url.
        /// </summary>
        public string CallbackUrl { get; set; }

        /// <summary>
        /// Gets or sets the minutes to remember the client for sync. For the API's minimum and maximum retention times, please refer to the product documentation.
        /// </summary>
        public int RetentionTimeInMinutes { get; set; } = 60;

        /// <summary>
        /// Gets or sets the maximum number of notifications to queue for this client. For the API's minimum and maximum retention times, please refer to the product documentation.
        /// </summary>
        public int BufferSize { get; set; } = 64;

        /// <summary>
        /// Gets or sets the last sync attempt timestamp.
        /// </summary>
        public DateTime? LastSyncAttempt { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the last successful callback. Will be null, if the client has never succeeded with a callback.
        /// </summary>
        public DateTime? LastSucceededSync { get; set; }

        /// <summary>
        /// Gets or sets the time out for the sending of the callback.
        /// </summary>
        public int TimeoutPerCall { get; set; }

        /// <summary>
        /// Gets a value indicating whether empty notifications shall be sent as a heartbeat (replies are checked for status code OK).
        /// </summary>
        public bool SendEmptyNotificationAsHeartbeat { get; set; }

        /// <summary>
        /// Gets or sets the registration timestamp.
        /// </summary>
        public DateTime RegistrationTimestamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the client is still alive and expecting callbacks (that is the newer than the retention time).
        /// If for some reason the client becomes zombie (that is not sending "newer-than-retention-time calls"), no callbacks will be sent
        /// until the API gets aware of the client being still alive.
        /// </summary>
        public bool KeepAlive { get; set; }

        /// <summary>
        /// Gets or sets the authentication method used for securing the callback.
        /// </summary>
        public CallbackAuthenticationMethod AuthenticationMethod { get; set; }

        /// <summary>
        /// Gets or sets the credentials as secret for the authentication process.
        /// </summary>
        public string SecuredAuthenticationCredentials { get; set; }

        /// <summary>
        /// Gets or sets the configured notification interval in msec.
        /// </summary>
        public int NotificationIntervalInMsec { get; set; }
    }
}
