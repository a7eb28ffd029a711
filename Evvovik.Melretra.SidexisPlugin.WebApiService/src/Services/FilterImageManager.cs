using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Filters;
using ModalitySession = PELRELIN.FiltersApi.V1.Types.ModalitySession;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// Keeps the images of the filter API as PNG files, one per resource id, in the filters folder under the web
  /// host's media path. A resource is created from an uploaded PNG with its image info or from a copy of an
  /// acquisition session's image, and is served until it is deleted or expires.
  /// </summary>
  public class FilterImageManager : IFilterImageManager
  {
    /// <summary>
    /// As long as the media route lets clients cache an image.
    /// </summary>
    private static readonly TimeSpan ResourceLifetime = TimeSpan.FromHours(1);

    private readonly ConcurrentDictionary<string, ImageResource> _resources = new ConcurrentDictionary<string, ImageResource>();
    private readonly IWebHostMapper _webHostMapper;
    private readonly IAcquisitionManager _acquisitionManager;

    public FilterImageManager(IWebHostMapper webHostMapper, IAcquisitionManager acquisitionManager)
    {
      _webHostMapper = webHostMapper;
      _acquisitionManager = acquisitionManager;
    }

    public async Task<ImageResource> Create(Stream stream, string mediaType, ImageInfo imageInfo)
    {
      var resource = NewResource(mediaType, imageInfo, null);
      using (var file = File.Create(resource.ImagePhysicalPath))
      {
        await stream.CopyToAsync(file);
      }

      _resources[resource.Id] = resource;
      return resource;
    }

    /// <summary>
    /// Null when the session or its image is not found.
    /// </summary>
    public ImageResource Create(ModalitySession modalitySession)
    {
      var image = _acquisitionManager.GetSession(modalitySession.SessionId)?.GetImage(modalitySession.ImageId);
      if (image == null || !File.Exists(image.ImagePhysicalPath))
      {
        return null;
      }

      var resource = NewResource("image/png", image, modalitySession);
      File.Copy(image.ImagePhysicalPath, resource.ImagePhysicalPath);
      _resources[resource.Id] = resource;
      return resource;
    }

    public ImageResource Get(string id)
    {
      if (!_resources.TryGetValue(id, out var resource))
      {
        return null;
      }

      if (resource.Expires > DateTime.UtcNow)
      {
        return resource;
      }

      Delete(id);
      return null;
    }

    /// <summary>
    /// The image decoded whole and frozen, so the file is not held open and the bitmap can be used on any thread.
    /// </summary>
    public Task<BitmapSource> GetBitmapSource(string id)
    {
      var resource = Get(id);
      if (resource == null || !File.Exists(resource.ImagePhysicalPath))
      {
        return Task.FromResult<BitmapSource>(null);
      }

      using (var stream = File.OpenRead(resource.ImagePhysicalPath))
      {
        BitmapSource bitmap = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
        bitmap.Freeze();
        return Task.FromResult(bitmap);
      }
    }

    public bool Delete(string id)
    {
      if (!_resources.TryRemove(id, out var resource))
      {
        return false;
      }

      File.Delete(resource.ImagePhysicalPath);
      return true;
    }

    private ImageResource NewResource(string mediaType, ImageInfo imageInfo, ModalitySession modalitySession)
    {
      var folder = _webHostMapper.MapUrlToPhysicalPath(_webHostMapper.MediaVirtualPath + "filters/");
      Directory.CreateDirectory(folder);
      var id = Guid.NewGuid().ToString("N");
      var createdOn = DateTime.UtcNow;
      return new ImageResource
      {
        Id = id,
        MediaType = mediaType,
        CreatedOn = createdOn,
        Expires = createdOn + ResourceLifetime,
        ImagePhysicalPath = Path.Combine(folder, id + ".png"),
        ModalitySession = modalitySession,
        ImageInfo = imageInfo
      };
    }
  }
}
