/*
 * Pairs one task mode with a sharpness, one entry of TaskPreferences.
 */
namespace Evvovik.Filters.Omega.V1.Types;

using static OmegaFilterInfo;

public class TaskPreference
{
    public OmegaFilterParamSettings TaskName;
    public double Sharpness;

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to rebuild entries.
    /// </summary>
    public TaskPreference()
    {
    }

    public TaskPreference(OmegaFilterParamSettings task, double sharpness)
    {
        TaskName = task;
        Sharpness = sharpness;
    }
}
