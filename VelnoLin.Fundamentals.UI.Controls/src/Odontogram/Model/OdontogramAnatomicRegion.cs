namespace VelnoLin.Fundamentals.UI.Controls.Odontogram.Model
{
    /// <summary>
    /// One item of the odontogram; the chart matches selections by LogicalName.
    /// </summary>
    public class OdontogramAnatomicRegion
    {
        public OdontogramAnatomicRegion(OdontogramAnatomicRegionName logicalName)
        {
            LogicalName = logicalName;
        }

        public OdontogramAnatomicRegionName LogicalName { get; }
    }
}
