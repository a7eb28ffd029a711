namespace Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts
{
    /// <summary>
    /// A grey image of Width x Height pixels row by row, Depth bits used of each, Stride bytes a row.
    /// </summary>
    public class RawImage
    {
        public int Depth { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Stride { get; set; }

        public ushort[] Pixels { get; set; }
    }
}
