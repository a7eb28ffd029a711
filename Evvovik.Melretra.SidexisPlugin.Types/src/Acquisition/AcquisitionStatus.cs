/*
 * Plain status record with no logic: a State from the nested enum, a Ready flag, an image count
 * and the id of the latest image. Nothing here keeps these values consistent with each other.
 */
namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// The state of an acquisition session as pushed to its subscribers.
    /// </summary>
    public class AcquisitionStatus
    {
        /// <summary>
        /// The members carry the default numbers 0 to 12 in order, so a new status starts as Idle.
        /// Reordering the members changes their numbers.
        /// </summary>
        public enum AcquisitionState
        {
            Idle,
            Standby,
            Active,
            Exposing,
            Exposed,
            Sampling,
            Sampled,
            Reading,
            Readed,
            Setup,
            Ready,
            Downloaded,
            Error
        }

        public string LastImageId { get; set; }
        public bool Ready { get; set; }
        public AcquisitionState State { get; set; }
        public int TotalImages { get; set; }
    }
}
