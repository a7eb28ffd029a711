/*
 * Describes one running session: its id, bound device, image folder URL, current AcquisitionStatus
 * and collected images. Clients follow status changes through a ClientSubscription they subscribe
 * and unsubscribe. Images are fetched one at a time by id, or as a page given by start and limit.
 */
using System.Collections.Generic;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition
{
    public interface IAcquisitionSession
    {
        string SessionId { get; }
        AcquisitionSession Session { get; }
        IDevice Device { get; }

        string ImageFolderUrl { get; }

        AcquisitionStatus Status { get; }

        AcquisitionInfo AcquisitionInfo { get; set; }

        bool IsReadingImage { get; }

        void SubscribeToStatusEvents(ClientSubscription<AcquisitionStatus> client);
        void UnsubscribeFromStatusEvents(ClientSubscription<AcquisitionStatus> client);

        IEnumerable<ImageInfo> GetImages(int start, int limit);

        ImageInfo GetImage(string imageId);
    }
}
