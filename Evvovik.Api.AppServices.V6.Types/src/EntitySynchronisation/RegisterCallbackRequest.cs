namespace Evvovik.Api.AppServices.V6.Types.EntitySynchronisation
{
    /// <summary>
    /// Contains the information necessary to register a callback.
    /// </summary>
    public class RegisterCallbackRequest
    {
        /// <summary>
        /// Creates a new instance of <see cref="RegisterCallbackRequest"/> class.
        /// </summary>
        /// <param name="callbackUrl">The callback url, the client expects callbacks on.</param>
        /// <param name="entityTypes">Types of entities regsitered for synchronisation.</param>
        /// <param name="retentionTime">Minutes to remember a client for sync. If <c>null</c> the APIs default retention time is used.</param>
        /// <param name="notificationIntervalInMsec">Interval time of notifications in msec. If <c>null</c> the API's interval is used.</param>
        /// <param name="bufferSize">Number of changesets per callback to buffer. If <c>null</c> the API's default buffer size is used.</param>
        /// <param name="sendEmptyNotificationAsHeartbeat">Indicating whether empty notifications shall be sent as a heartbeat (replies are checked for status code OK).</param>
        /// <param name="authenticationMethod">The authentication method used for securing callbacks().</param>
        /// <param name="authenticationCredentials">The credentials necessary for the authentication process.</param>
        public RegisterCallbackRequest(string callbackUrl, string[] entityTypes, int? retentionTime = 60, int? notificationIntervalInMsec = 3000, int? bufferSize = 64, bool sendEmptyNotificationAsHeartbeat = true, CallbackAuthenticationMethod authenticationMethod = CallbackAuthenticationMethod.None, string authenticationCredentials = null)
        {
            // The defaults are 60 minutes retention, 3000 ms interval and 64 buffered changesets.
            // Passing null explicitly defers to the API's own defaults instead.
            this.CallbackUrl = callbackUrl;
            this.EntityTypes = entityTypes;
            this.RetentionTime = retentionTime;
            this.BufferSize = bufferSize;
            // Values are stored unvalidated. Any clamping to valid ranges happens elsewhere, for
            // example where a RegisteredCallback is built from this request.
            this.NotificationIntervalInMsec = notificationIntervalInMsec;
            this.SendEmptyNotificationAsHeartbeat = sendEmptyNotificationAsHeartbeat;
            this.AuthenticationMethod = authenticationMethod;
            // Credentials are kept as plain text in this object. With the method left at None,
            // they are expected to be null.
            this.AuthenticationCredentials = authenticationCredentials;
        }

        /// <summary>
        /// Gets or sets the buffer size, describing how many changesets per notification are buffered until the buffer is emptied.
        /// </summary>
        public int? BufferSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the interval of notification in msec.
        /// </summary>
        public int? NotificationIntervalInMsec { get; set; }

        /// <summary>
        /// Gets the callback url, the client expects callbacks on.
        /// </summary>
        public string CallbackUrl { get; }

        /// <summary>
        /// Gets the authentication method used for securing callbacks.
        /// </summary>
        public CallbackAuthenticationMethod AuthenticationMethod { get; }

        /// <summary>
        /// Gets the credentials necessary for the authentication process.
        /// </summary>
        public string AuthenticationCredentials { get; }

        /// <summary>
        /// Gets the minutes to remember the client for sync. For the API's minimum and maximum retention times, please refer to the product documentation.
        /// </summary>
        public int? RetentionTime { get; }

        /// <summary>
        /// Gets the types of entities registered for synchronisation.
        /// </summary>
        public string[] EntityTypes { get; }

        /// <summary>
        /// Gets a value indicating whether empty notifications shall be sent as a heartbeat (replies are checked for status code OK).
        /// </summary>
        public bool SendEmptyNotificationAsHeartbeat { get; }
    }
}
