namespace PELRELIN.ModalityApi.V1.Types
{
    public class AcquisitionInfo
    {
        public bool Enable { get; set; }
        /// <summary>
        /// Null when no rotation is given; otherwise 0, 90, 180 or 270.
        /// </summary>
        public int? Rotation { get; set; }
        public BinningMode? Binning { get; set; }
        public bool ApplyLut { get; set; }
        public string Context { get; set; }
    }
}
