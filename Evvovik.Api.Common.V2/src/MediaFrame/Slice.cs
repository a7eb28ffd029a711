/*
 * Mutable slice plane: two 3D direction vectors U and V and a center point, stored without
 * normalizing or checking the vectors.
 */
using System.Windows.Media.Media3D;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class Slice
    {
        public Slice(Vector3D u, Vector3D v, Point3D centerPoint)
        {
            CenterPoint = centerPoint;
            U = u;
            V = v;
        }

        public Vector3D U { get; set; }

        public Vector3D V { get; set; }

        public Point3D CenterPoint { get; set; }
    }
}
