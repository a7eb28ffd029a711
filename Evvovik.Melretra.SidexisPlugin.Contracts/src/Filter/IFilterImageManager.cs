/*
 * Declares a contract for image resources: callers create one from a stream, a media type and
 * image info, or from a modality session, then use a string id to get, load as a WPF bitmap, or
 * delete it.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Filters;
using ModalitySession = PELRELIN.FiltersApi.V1.Types.ModalitySession;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Filter
{
    /// <summary>
    /// Stores filtered images as resources that are addressed by id.
    /// </summary>
    public interface IFilterImageManager
    {
        /// <summary>
        /// Only the stream overload is asynchronous.
        /// </summary>
        Task<ImageResource> Create(Stream stream, string mediaType, ImageInfo imageInfo);
        ImageResource Create(ModalitySession modalitySession);
        ImageResource Get(string id);

        Task<BitmapSource> GetBitmapSource(string id);
        bool Delete(string id);
    }
}
