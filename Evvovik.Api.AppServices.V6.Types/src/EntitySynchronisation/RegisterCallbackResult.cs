namespace Evvovik.Api.AppServices.V6.Types.EntitySynchronisation
{
    using System;

    /// <summary>
    /// This class contains information about a registration process of a callback.
    /// </summary>
    public class RegisterCallbackResult
    {
        /// <summary>
        /// Creates a new instance of <see cref="RegisterCallbackResult"/> class.
        /// </summary>
        /// <param name="guid">The guid of the registration.</param>
        /// <param name="callbackUrl">The callback URL (the URL on the client side the callbacks will be send too).</param>
        /// <param name="registeredTypes">Types of entities registered for synchronisation.</param>
        /// <param name="notificationIntervalInMsec">Configured notification interval in msec.</param>
        /// <param name="sendEmptyNotificationAsHeartbeat">A flag indicatiing whether notifications without changesets should be sent as Heartbeats.</param>
        /// <param name="registrationSucceeded">Indicates whether or not the registration of the client was successful.</param>
        /// <param name="reason">The reason in case the registration fails.</param>
        public RegisterCallbackResult(Guid guid, string callbackUrl, string[] registeredTypes, int notificationIntervalInMsec, bool sendEmptyNotificationAsHeartbeat, bool registrationSucceeded, string reason)
        {
            // Values are stored unchecked. A failed registration is expected to carry a reason,
            // while a successful one may pass a null reason.
            this.Guid = guid;
            this.RegisteredTypes = registeredTypes;
            this.CallbackUrl = callbackUrl;
            // The interval reported here is stored as given, so it may differ from the value the
            // client requested if the caller passes the effective, clamped interval.
            this.NotificationIntervalInMsec = notificationIntervalInMsec;
            this.SendEmptyNotificationAsHeartbeat = sendEmptyNotificationAsHeartbeat;
            this.RegistrationSucceeded = registrationSucceeded;
            this.Reason = reason;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the registration of the client was successful.
        /// </summary>
        public bool RegistrationSucceeded { get; set; }

        /// <summary>
        /// Gets or sets the reason, if the registration could not be finished.
        /// </summary>
        public string Reason { get; }

        /// <summary>
        /// Gets the callback URL (the URL on the client side the callbacks will be send too).
        /// </summary>
        public string CallbackUrl { get; }

        /// <summary>
        /// Gets the guid of the registration.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Gets the types of entities registered for synchronisation.
        /// </summary>
        public string[] RegisteredTypes { get; }

        /// <summary>
        /// A flag indicatiing whether notifications without changesets should be sent as Heartbeats.
        /// </summary>
        public bool SendEmptyNotificationAsHeartbeat { get; }

        /// <summary>
        /// Gets or sets notification interval in msec.
        /// </summary>
        public int NotificationIntervalInMsec { get; set; }
    }
}
