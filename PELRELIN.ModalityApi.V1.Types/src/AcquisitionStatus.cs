namespace PELRELIN.ModalityApi.V1.Types
{
    public class AcquisitionStatus
    {
        /// <summary>
        /// The plugin's states, plus the terminal states Completed, Faulted and Cancelled of the V1 API.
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
            Error,
            Completed,
            Faulted,
            Cancelled
        }

        public string LastImageId { get; set; }
        public bool Ready { get; set; }
        public AcquisitionState State { get; set; }
        public int TotalImages { get; set; }
    }
}
