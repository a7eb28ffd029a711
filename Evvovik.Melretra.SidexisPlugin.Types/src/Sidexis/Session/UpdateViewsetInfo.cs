namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session
{
    /// <summary>
    /// Places an image (or none) into the viewbox at an order position.
    /// </summary>
    public class UpdateViewsetInfo
    {
        public int OrderPosition { get; set; }
        public string ImageId { get; set; }
    }
}
