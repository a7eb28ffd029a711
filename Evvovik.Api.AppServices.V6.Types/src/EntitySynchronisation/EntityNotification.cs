namespace Evvovik.Api.AppServices.V6.Types.EntitySynchronisation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class packs an number of <see cref="EntityContainer"/> for notification.
    /// </summary>
    public class EntityNotification
    {
        /// <summary>
        /// Creates a new instance of <see cref="EntityNotification"/>.
        /// </summary>
        /// <param name="entities">The entities to be packed.</param>
        /// <param name="sessionId">The session id of the entity sync provider.</param>
        /// <param name="bufferOverflow">Indicates whether the internal buffer has overflown of changeset.</param>
        /// <param name="sequenceNr">the sequence number (notifications are counted from 0 on).</param>
        public EntityNotification(IEnumerable<EntityContainer> entities, Guid sessionId, bool bufferOverflow, int sequenceNr)
        {
            // The input is copied to an array once, so later changes to the source sequence do not
            // alter the notification. A null input stays null instead of becoming empty.
            this.Entities = entities != null ? entities.ToArray() : null;
            this.SessionId = sessionId;
            this.SequenceNumber = sequenceNr;
            this.BufferOverflow = bufferOverflow;
            // The timestamp is taken at construction, not at send time. A delayed delivery
            // therefore carries the creation time.
            this.NotificationTimestampUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets a value indicating whether the internal buffer has overflown of changeset.
        /// </summary>
        public bool BufferOverflow { get; }

        /// <summary>
        /// Gets the timestamp of the notification.
        /// </summary>
        public DateTime NotificationTimestampUtc { get; }

        /// <summary>
        /// Gets the session id of the entity sync provider.
        /// </summary>
        public Guid SessionId { get; }

        /// <summary>
        /// Gets the collection of <see cref="EntityContainer"/>.
        /// </summary>
        public EntityContainer[] Entities { get; }

        /// <summary>
        /// Gets the sequence number (notifications are counted from 0 on).
        /// </summary>
        public int SequenceNumber { get; }
    }
}
