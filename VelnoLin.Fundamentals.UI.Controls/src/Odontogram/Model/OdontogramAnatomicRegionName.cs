/*
 * Logical names of the odontogram's regions: the permanent teeth Tooth11..Tooth48 and the primary
 * teeth Tooth51..Tooth85, named by FDI number (quadrant digit, then tooth digit), which is what
 * Extension.GetToothQuadrantNumber and GetToothNumber read back from the name.
 */
namespace VelnoLin.Fundamentals.UI.Controls.Odontogram.Model
{
    public enum OdontogramAnatomicRegionName
    {
        Tooth11 = 11, Tooth12 = 12, Tooth13 = 13, Tooth14 = 14, Tooth15 = 15, Tooth16 = 16, Tooth17 = 17, Tooth18 = 18,
        Tooth21 = 21, Tooth22 = 22, Tooth23 = 23, Tooth24 = 24, Tooth25 = 25, Tooth26 = 26, Tooth27 = 27, Tooth28 = 28,
        Tooth31 = 31, Tooth32 = 32, Tooth33 = 33, Tooth34 = 34, Tooth35 = 35, Tooth36 = 36, Tooth37 = 37, Tooth38 = 38,
        Tooth41 = 41, Tooth42 = 42, Tooth43 = 43, Tooth44 = 44, Tooth45 = 45, Tooth46 = 46, Tooth47 = 47, Tooth48 = 48,
        Tooth51 = 51, Tooth52 = 52, Tooth53 = 53, Tooth54 = 54, Tooth55 = 55,
        Tooth61 = 61, Tooth62 = 62, Tooth63 = 63, Tooth64 = 64, Tooth65 = 65,
        Tooth71 = 71, Tooth72 = 72, Tooth73 = 73, Tooth74 = 74, Tooth75 = 75,
        Tooth81 = 81, Tooth82 = 82, Tooth83 = 83, Tooth84 = 84, Tooth85 = 85
    }
}
