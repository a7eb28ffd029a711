/*
 * Reads the quadrant and tooth digits from a region's enum name; names without Tooth give -1.
 */
using VelnoLin.Fundamentals.UI.Controls.Odontogram.Model;
using System;
using System.Linq;

namespace VelnoLin.Fundamentals.UI.Controls.Odontogram
{
    public static class Extension
    {
        #region Public Methods

        public static int GetToothQuadrantNumber(this OdontogramAnatomicRegionName logicalName)
        {
            string nameContext = logicalName.ToString();

            if (!nameContext.Contains("Tooth"))
            {
                return -1;
            }

            // The character at index 5, right after a leading Tooth, is the quadrant; values above
            // 4 lose 4, so a name like Tooth52 gives 1. A non-digit there makes int.Parse throw.
            int quadrant = int.Parse(nameContext.Substring(5, 1));

            if(quadrant > 4)
            {
                quadrant -= 4;
            }

            return quadrant;
        }

        public static int GetToothNumber(this OdontogramAnatomicRegionName logicalName)
        {
            string nameContext = logicalName.ToString();

            if (!nameContext.Contains("Tooth"))
            {
                return -1;
            }

            return int.Parse(nameContext.Substring(6, 1));
        }

        #endregion //Public Methods
    }
}
