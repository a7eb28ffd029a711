/*
 * Mutable triple of values named U, V and Z, stored as given with no range check.
 */
namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class Rotation
    {
        public Rotation(double u, double v, double z)
        {
            U = u;
            V = v;
            Z = z;
        }

        public double U { get; set; }

        public double V { get; set; }

        public double Z { get; set; }
    }
}
