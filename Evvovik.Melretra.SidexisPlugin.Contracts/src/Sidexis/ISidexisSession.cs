using System.Collections.Generic;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Sidexis
{
    /// <summary>
    /// A single acquisition session in Sidexis, holding its session info, at most one current
    /// ViewSet and the images created for it. Instances are obtained from ISidexisSessionManager by
    /// acquisition session id.
    /// </summary>
    public interface ISidexisSession
    {
        /// <summary>
        /// The middleware session object this session was created or last updated with through the
        /// session manager.
        /// </summary>
        SidexisSessionInfo SessionInfo { get; }

        /// <summary>
        ///     Gets the current ViewSet, if one was already created.
        /// </summary>
        /// <value>The current ViewSet, <c>null</c> if none was created yet.</value>
        ViewsetInstance Viewset { get; }

        /// <summary>
        ///     Returns the url to the root folder of the images created in this session
        /// </summary>
        string ImageFolderUrl { get; }

        /// <summary>
        ///     Creates an asynchronous task which will create a new ViewSet resource in Sidexis
        /// </summary>
        /// <param name="template">The template which will be used</param>
        Task<ViewsetInstance> CreateViewset(ViewsetTemplate template);

        /// <summary>
        ///     Creates an asynchronous task which loads a ViewSet resource from Sidexis
        /// </summary>
        /// <param name="viewsetId">The id of the ViewSet instance being loaded</param>
        /// <param name="cultureResource">the culture resource (de-de, en-us etc)</param>
        Task<ViewsetInstance> RestoreViewset(string viewsetId, string cultureResource);

        /// <summary>
        ///     Creates a task which asynchronously updates a ViewSet resource based on the provided information.
        /// </summary>
        /// <param name="updateViewsetInfo">The update information for the session.</param>
        Task<ViewsetInstance> UpdateViewset(List<UpdateViewsetInfo> updateViewsetInfo);

        /// <summary>
        ///     Creates an asynchronous task which deletes the currently active ViewSet resource in Sidexis.
        /// </summary>
        Task DeleteViewset();

        /// <summary>
        ///     Creates a new image instance and matching image resource in Sidexis.
        /// </summary>
        /// <param name="imageCreateInfo">The create information.</param>
        SidexisImageInfo CreateImage(SidexisImageCreateInfo imageCreateInfo);

        /// <summary>
        ///     Gets a Sidexis image instance based on the specific id
        /// </summary>
        /// <param name="imageId">The id to look for.</param>
        SidexisImageInfo GetImage(string imageId);

        /// <summary>
        ///     Creates an asynchronous task which will store the provided image update info as binary resources in Sidexis.
        /// </summary>
        /// <param name="imageId">The id of the image in Sidexis to update</param>
        /// <param name="imageUpdateInfo">The update information for the image.</param>
        Task<SidexisImageInfo> StoreImage(string imageId, SidexisImageUpdateInfo imageUpdateInfo);

        /// <summary>
        ///     Creates a task which asynchronously updates an image resource based on the provided information.
        /// </summary>
        /// <param name="imageId">The id of the image in Sidexis to update</param>
        /// <param name="imageUpdateInfo">The update information for the session.</param>
        Task<SidexisImageInfo> UpdateImage(string imageId, SidexisImageUpdateInfo imageUpdateInfo);

        /// <summary>
        ///     Gets the differentiation of image creation or image saving based on the client needs
        /// </summary>
        bool AreImagesStored();
    }
}
