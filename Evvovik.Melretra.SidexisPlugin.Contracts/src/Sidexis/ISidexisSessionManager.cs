using System.Collections.Generic;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRecovery;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Sidexis
{
    /// <summary>
    /// Owns the set of active Sidexis sessions keyed by acquisition session id, plus a separate
    /// store of rescue information for abandoned sessions. The abandoned store is keyed by session
    /// id, so an abandoned entry can be looked up and removed independently of the active session
    /// with the same id.
    /// </summary>
    public interface ISidexisSessionManager
    {
        /// <summary>
        ///     Creates a new Sidexis Session
        /// </summary>
        /// <param name="acqSessionId">string Id of the Acquisition Root object in Sidexis USP</param>
        /// <param name="session">the middleware session object</param>
        ISidexisSession CreateSession(string acqSessionId, SidexisSessionInfo session);


        /// <summary>
        ///     Retrieve a Sidexis Session
        /// </summary>
        /// <param name="acqSessionId">string Id of the Acquisition Root object in Sidexis USP</param>
        /// <returns>a Sidexis Session for the specified acqSessionId</returns>
        ISidexisSession GetSession(string acqSessionId);

        /// <summary>
        /// Retrieve all currently active Sidexis sessions.
        /// <returns>A collection of all currently active sessions.</returns>
        /// </summary>
        IEnumerable<ISidexisSession> GetActiveSessions();

        /// <summary>
        ///     Updates an existing sessions's info
        /// </summary>
        /// <param name="acqSessionId">Id of the session to manage</param>
        /// <param name="session">the updated middleware session object</param>
        /// <returns>the updated Sidexis Session</returns>
        ISidexisSession UpdateSession(string acqSessionId, SidexisSessionInfo session);

        /// <summary>
        ///     Deletes an existing Sidexis session
        /// </summary>
        /// <param name="acqSessionId">Id of the session to manage</param>
        /// <returns>True if a session was actually deleted otherwise false</returns>
        bool DeleteSession(string acqSessionId);

        /// <summary>
        ///     Adds indemnity information required to resending or rescuing an abandoned session
        /// </summary>
        /// <param name="rescueSessionInfo">indemnity information required to resend a session</param>
        /// <returns>success indicator</returns>
        bool AddAbandonedSession(RescueSessionInfo rescueSessionInfo);

        /// <summary>
        ///     Retrieve all abandoned Session resend information
        /// </summary>
        IEnumerable<RescueSessionInfo> GetAbandonedSessions();

        /// <summary>
        ///     Retrieve abandoned session resend information by session id
        /// </summary>
        /// <param name="sessionId">the session id</param>
        /// <returns>the matching abandoned session resend information; otherwise <c>null</c></returns>
        RescueSessionInfo GetAbandonedSession(string sessionId);

        /// <summary>
        ///     Remove an abandoned information resend entry for a specific session
        /// </summary>
        /// <param name="sessionId">the session id</param>
        RescueSessionInfo RemoveAbandonedSession(string sessionId);

        /// <summary>
        /// Rebuilds the middleware session info from stored rescue information, for a session that
        /// is no longer active.
        /// </summary>
        SidexisSessionInfo GetAbandonedSessionInfo(RescueSessionInfo rescueInfo);

        /// <summary>
        /// Rebuilds the ViewSet of an abandoned session from its rescue information.
        /// </summary>
        ViewsetInstance GetAbandonedViewset(RescueSessionInfo rescueInfo);

        /// <summary>
        /// Sends the images kept for an abandoned session to Sidexis again and yields the resulting
        /// session info. Callers decide separately whether to call RemoveAbandonedSession
        /// afterwards.
        /// </summary>
        Task<SidexisSessionInfo> ResendAbandonedImages(RescueSessionInfo rescueInfo);

        /// <summary>
        /// Packs the images kept for an abandoned session into an archive and yields its location
        /// as a string.
        /// </summary>
        Task<string> CreateAbandonedImageArchive(RescueSessionInfo rescueInfo);
    }
}
