/*
 * Three combinable single-bit flags; Slice0 | Slice1 | Slice2 is 0x7.
 */
using System;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    [Flags]
    public enum SliceOrientationForThickSliceMediaFrame
    {
        Slice0 = 0x1,
        Slice1 = 0x2,
        Slice2 = 0x4
    }
}
