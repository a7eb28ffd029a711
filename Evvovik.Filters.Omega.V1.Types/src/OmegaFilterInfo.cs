/*
 * Holds Omega filter settings (a LUT transform, a selected task mode, a sharpness and per-task
 * sharpness preferences) in a form FilterInfoSerialization writes as XML.
 */
namespace Evvovik.Filters.Omega.V1.Types;

using System.Collections.Generic;

public class OmegaFilterInfo
{
    public enum OmegaFilterParamSettings
    {
        IO7_GENERALDENTISTRY,
        IO7_ENDO,
        IO7_RESTORATIVE,
        IO7_PERIO
    }

    /// <summary>
    /// Static, so it is not written into the serialized XML.
    /// </summary>
    public static string FILTER_KEY = "Evvovik.Filters.Omega.V1";

    /// <summary>
    /// Builds a fresh instance on every access, so callers can change it without altering later
    /// defaults; gray values span 0 to 65535.
    /// </summary>
    public static OmegaFilterInfo Default => new()
    {
        LutTransform = new LutTransformInfo()
        {
            TotalGrays = ushort.MaxValue,
            MinimumGray = 0,
            MaximumGray = ushort.MaxValue,
            Gamma = 1.0,
            Slope = -ushort.MaxValue,
            Offset = ushort.MaxValue
        },
        OmegaParam = OmegaFilterParamSettings.IO7_GENERALDENTISTRY,
        Sharpness = 70,
        TaskPreferences = new List<TaskPreference>()
        {
            new(OmegaFilterParamSettings.IO7_GENERALDENTISTRY, 70.0),
            new(OmegaFilterParamSettings.IO7_ENDO, 70.0),
            new(OmegaFilterParamSettings.IO7_RESTORATIVE, 60.0),
            new(OmegaFilterParamSettings.IO7_PERIO, 75.0)
        }
    };

    public LutTransformInfo LutTransform {get; set;}
    public OmegaFilterParamSettings OmegaParam {get; set;}
    public int Sharpness {get; set;}
    /// <summary>
    /// A public field, which XmlSerializer still writes; null unless set.
    /// </summary>
    public List<TaskPreference> TaskPreferences;
}
