namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets
{
    /// <summary>
    /// A viewset created from a template, identified by the Sidexis guid.
    /// </summary>
    public class ViewsetInstance : ViewsetTemplate
    {
        public string Guid { get; set; }

        public void SaveToFile(string path)
        {
            JsonFile.Save(this, path);
        }
    }
}
