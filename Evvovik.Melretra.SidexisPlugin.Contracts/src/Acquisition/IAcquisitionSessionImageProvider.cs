/*
 * Receives acquired images one ImageInfo per AddImage call.
 */
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition
{
    public interface IAcquisitionSessionImageProvider
    {
        void AddImage(ImageInfo imageInfo);
    }
}
