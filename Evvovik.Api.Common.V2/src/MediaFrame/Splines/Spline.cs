/*
 * Immutable record of a spline's thickness, height and length, set once in the constructor without
 * range checks.
 */
namespace Evvovik.Api.Common.V2.MediaFrame.Splines
{
    public class Spline
    {
        public Spline(double thickness, double height, double length)
        {
            Thickness = thickness;
            Height = height;
            Length = length;
        }

        public double Thickness { get; }

        public double Height { get; }

        public double Length { get; }
    }
}
