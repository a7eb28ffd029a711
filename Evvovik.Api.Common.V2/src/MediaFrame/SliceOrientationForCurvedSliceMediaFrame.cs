/*
 * Six combinable single-bit flags; no member stands for zero.
 */
using System;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    [Flags]
    public enum SliceOrientationForCurvedSliceMediaFrame
    {
        Slice0 = 0x1,
        Slice1 = 0x2,
        Slice2 = 0x4,
        Slice3 = 0x8,
        Slice4 = 0x10,
        Slice5 = 0x20
    }
}
