/*
 * Holds the panorama splines as the very sequence passed in, stored by reference and not
 * enumerated here.
 */
using System.Collections.Generic;

namespace Evvovik.Api.Common.V2.MediaFrame.Splines
{
    public class SplinesForMedia
    {
        public SplinesForMedia(IEnumerable<Spline> panoramaSpline)
        {
            PanoramaSplines = panoramaSpline;
        }

        public IEnumerable<Spline> PanoramaSplines { get; }
    }
}
