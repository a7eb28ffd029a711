namespace Evvovik.Api.AppServices.V6.Types.EntitySynchronisation
{
    using System;

    /// <summary>
    /// This class contains information about a syncable workflow entity.
    /// </summary>
    public class EntityContainer
    {
        /// <summary>
        /// Creates a new instance of the <see cref="EntityContainer"/> class.
        /// </summary>
        /// <param name="guid">The guid of the entity. Guid.Empty is not accepted.</param>
        /// <param name="typeString">Type of the entity.</param>
        /// <param name="changeOperation">Type of change.</param>
        /// <param name="timeStampUtc"> Time of change.</param>
        public EntityContainer(Guid guid, string typeString, ChangeOperationType changeOperation, DateTime timeStampUtc)
        {
            // Guid.Empty is documented as not accepted, but it is stored without a check here. All
            // values are read-only after construction.
            this.Guid = guid;
            this.TypeString = typeString;
            this.ChangeOperation = changeOperation;
            // The value is stored as given and its DateTimeKind is not converted, so callers must
            // pass UTC themselves.
            this.TimeStampUtc = timeStampUtc;
        }

        /// <summary>
        /// Gets time of change (UTC).
        /// </summary>
        public DateTime TimeStampUtc { get; }

        /// <summary>
        /// Gets guid of the entity.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Gets type of the entity.
        /// </summary>
        public string TypeString { get; }

        /// <summary>
        /// Gets the type of change operation.
        /// </summary>
        public ChangeOperationType ChangeOperation { get; }
    }
}
