/*
 * Links one acquisition session to the Sidexis REST API. It tracks the session's images as
 * SidexisImageInfo records, stores them to Sidexis as media, and creates, restores and updates the
 * single viewset instance that places those images in viewboxes. The SessionInfo setter binds the
 * acquisition session and must run before most other members, because image lookups, the image
 * folder URL and every JSON snapshot go through _acquisitionSession. After changes, the session
 * info, each image record and the viewset are written as JSON files into the session's image
 * folder. Storing flags on images and on the viewset feed SessionInfo.IsStoring, and
 * AreImagesStored decides whether a viewset update may lift the rescue state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Windows.Media.Imaging;
using log4net;
using Evvovik.Melretra.Filters;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.Contracts.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
    /// <summary>
    /// Holds one viewset at a time in Viewset and a list of image records that grows as images are
    /// created, restored or stored; no member shown here removes entries from that list.
    /// </summary>
    public class SidexisSession : ISidexisSession
    {
        #region Fields
        private readonly IAcquisitionManager _acquisitionManager;
        private readonly ISidexisSessionManager _sidexisSessionManager;
        /// <summary>
        /// Records are looked up by ImageId with FirstOrDefault, so if two entries share an id,
        /// only the earlier one is ever returned.
        /// </summary>
        private readonly List<SidexisImageInfo> _sidexisImages = new List<SidexisImageInfo>();
        private readonly ISidexisApiHelper _sidexisApiHelper;
        private readonly IWebHostMapper _webHostMapper;
        private readonly ISingleImageViewsetFactory _singleImageViewsetFactory;
        private readonly IDeviceRegistrar _deviceRegistrar;
        private readonly ISettingsManager _settingsManager;
        private readonly ILog Log = LogManager.GetLogger(typeof(SidexisSession));
        /// <summary>
        /// Assigned only through the SessionInfo setter; the getter writes counters straight into
        /// it, so a session info must be set before SessionInfo is read.
        /// </summary>
        private SidexisSessionInfo _sidexisSessionInfo;
        /// <summary>
        /// Filled by the constructor's background task; while it is still null, CreateFilterInfo
        /// uses the Default Select or Supreme settings.
        /// </summary>
        private SensorSettings _sensorSettings;
        /// <summary>
        /// Filled after the sensor settings by the same background task; while it is null, Velocity
        /// images get the Default Omega filter.
        /// </summary>
        private Evvovik.Filters.Omega.V1.Types.OmegaFilterInfo _omegaSettings;
        /// <summary>
        /// Resolved from the acquisition manager by the SessionInfo setter and null until a
        /// non-empty SessionId has been set.
        /// </summary>
        private IAcquisitionSession _acquisitionSession;
        #endregion

        #region Properties
        /// <summary>
        /// True while CreateViewset or UpdateViewset is working against Sidexis; it is reported
        /// through SessionInfo.IsStoring.
        /// </summary>
        private bool IsStoringViewset { get; set; }
        public ViewsetInstance Viewset { get; set; }
        /// <summary>
        /// Base URL of the session's image folder; downloads and JSON snapshots append file names
        /// directly to it.
        /// </summary>
        public string ImageFolderUrl => _acquisitionSession.ImageFolderUrl;

        public SidexisSessionInfo SessionInfo
        {
            // Recomputes the counters on every read. TotalStored counts only images that are
            // stored and already linked to a viewset, so with three images, two uploaded and one
            // of them placed in a viewbox, TotalImages is 3 and TotalStored is 1.
            get
            {
                _sidexisSessionInfo.TotalImages = _sidexisImages.Count();
               _sidexisSessionInfo.TotalStored = _sidexisImages.Count(info => info.IsStored && !string.IsNullOrEmpty(info.AssociatedViewsetGuid));
               _sidexisSessionInfo.IsStoring = _sidexisImages.Any(info => info.IsStoring) || IsStoringViewset;
               // Device id, creation time and client name come from the bound acquisition session
               // and become null when none is bound.
               var acqSession = _acquisitionSession?.Session;
               _sidexisSessionInfo.DeviceId = acqSession?.DeviceId;
               _sidexisSessionInfo.CreatedOn = acqSession?.CreatedOn;
                _sidexisSessionInfo.ClientName = acqSession?.ClientName;
                return _sidexisSessionInfo;
            }
            set
            {
                _sidexisSessionInfo = value;
                // Binding happens only for a non-empty SessionId; otherwise the value is kept, the
                // previous acquisition session stays bound, and nothing is written. The lookup
                // must come before SerializeSession, which needs the session's folder URL.
                if (!string.IsNullOrEmpty(_sidexisSessionInfo?.SessionId))
                {
                    _acquisitionSession = _acquisitionManager.GetSession(_sidexisSessionInfo.SessionId);
                    SerializeSession(_sidexisSessionInfo);
                }
            }
        }
        #endregion

        public SidexisSession(IAcquisitionManager acquisitionManager
            , ISidexisApiFactory sidexisApiFactory
            , IWebHostMapper webHostMapper
            , ISettingsManager settingsManager
            , IDeviceRegistrar deviceRegistrar
            , ISidexisSessionManager sidexisSessionManager
            , ISingleImageViewsetFactory singleImageViewsetFactory)
        {
            // One API helper is created per session and used for every Sidexis call below.
            _sidexisApiHelper = sidexisApiFactory.CreateSidexisApiHelper();
            _acquisitionManager = acquisitionManager;
            _webHostMapper = webHostMapper;
            _singleImageViewsetFactory = singleImageViewsetFactory;
            _deviceRegistrar = deviceRegistrar;
            _sidexisSessionManager = sidexisSessionManager;
            _settingsManager = settingsManager;
            // The settings load in the background and are not awaited, so the constructor returns
            // at once, and CreateImage calls made before loading completes fall back to default
            // filter settings.
            Task.Factory.StartNew(async () =>
            {
                _sensorSettings = await _sidexisApiHelper.LoadSensorSettings();
                _omegaSettings = await _sidexisApiHelper.LoadOmegaSensorSettings();
            });
        }

        /// <summary>
        /// Replaces the current viewset with one built from the template. Single-image templates
        /// are built locally by the factory; others are created in Sidexis for the session's
        /// patient and order, and the local copy takes the returned id as its Guid, copies the
        /// template's geometry and descriptors, and starts with every viewbox empty.
        /// </summary>
        public async Task<ViewsetInstance> CreateViewset(ViewsetTemplate template)
        {
            if (template == null)
            {
                Log.Error("Attempt to create a viewset from empty or missing template");
                return null;
            }
            // Set before any remote call so SessionInfo reports IsStoring during creation; the
            // finally block clears it on every path, including a rethrown exception.
            IsStoringViewset = true;
            try
            {
                Log.Info($"CreateViewset with template {template.DescriptorInfo?.ShortName}");
                // Delete the ViewsetInstance created previously, replacing it with the new one
                if (Viewset != null && !_singleImageViewsetFactory.IsSingleImageViewset(Viewset))
                {
                    Log.DebugFormat("Deleting previous viewset instance...");
                    // Only a Sidexis-backed viewset is deleted remotely; a single-image viewset
                    // exists only locally and is simply replaced below.
                    await _sidexisApiHelper.DeleteViewsetInstance(Viewset.Guid);
                    Viewset = null;
                }

                if (_singleImageViewsetFactory.IsSingleImageViewset(template))
                {
                    Viewset = _singleImageViewsetFactory.CreateViewset(template);
                }
                else
                {
                    // If Sidexis returns an empty id, Viewset is not replaced: it stays null when
                    // the old one was deleted above, or keeps a previous single-image viewset.
                    var viewsetId = await _sidexisApiHelper.CreateViewsetInstance(template, SessionInfo.PatientId, SessionInfo.OrderId);
                    if (!string.IsNullOrEmpty(viewsetId))
                    {
                        Viewset = new ViewsetInstance
                        {
                            Width = template.Width,
                            Height = template.Height,
                            Guid = viewsetId,
                            DescriptorInfo = new DescriptorInfo
                            {
                                LogicalName = template.DescriptorInfo?.LogicalName,
                                ShortName = template.DescriptorInfo?.ShortName,
                                VerboseName = template.DescriptorInfo?.VerboseName
                            },
                            Viewboxes = template.Viewboxes.Select(vb => new Viewbox
                            {
                                AnatomicRegions = vb.AnatomicRegions,
                                DescriptorInfo = new DescriptorInfo
                                {
                                    LogicalName = vb.DescriptorInfo.LogicalName,
                                    ShortName = vb.DescriptorInfo.ShortName,
                                    VerboseName = vb.DescriptorInfo.VerboseName
                                },
                                Top = vb.Top,
                                Left = vb.Left,
                                Width = vb.Width,
                                Height = vb.Height,
                                OrderPosition = vb.OrderPosition,
                                SensorRotation = vb.SensorRotation,
                                AssociatedImageGuid = default
                            }).ToArray()
                        };
                    }
                }
                // SessionInfo returns the same stored object, so this updates ViewsetId in place
                // without going through the setter or writing the session JSON.
                SessionInfo.ViewsetId = Viewset?.Guid;
                SerializeViewset(Viewset);
                // Remembers the template's logical name as the "LastUsedTemplate" setting.
                _settingsManager.SetSetting("LastUsedTemplate", template.DescriptorInfo?.LogicalName);
                return Viewset;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
            finally
            {
                IsStoringViewset = false;
            }
        }

        public async Task<ViewsetInstance> RestoreViewset(string viewsetId, string locale)
        {
            // Loads an existing instance by id and locale from Sidexis, makes it current and pulls
            // its linked images into the session. The helper below returns true whenever it
            // finishes, so a found instance leads to both JSON files being written; a missing
            // instance returns null and leaves Viewset unchanged.
            Log.DebugFormat($"RestoreViewset with viewsetId {viewsetId}");
            //http://localhost/REST_API/V1/Viewsets/Instances/bda87720-9ecb-4a57-8c94-bda1880c4ff3
            var viewsetInstance = await _sidexisApiHelper.GetViewsetInstance(viewsetId, locale);
            if (viewsetInstance != null)
            {
                Viewset = viewsetInstance;
                // Save viewsetId to session json file
                SessionInfo.ViewsetId = Viewset?.Guid;
                if (await GetImageListsForViewsetAsync(SessionInfo.PatientId, viewsetInstance))
                {
                    SerializeViewset(viewsetInstance);
                    SerializeSession(SessionInfo);
                    return viewsetInstance;
                }
            }
            return null;
        }

        /// <summary>
        /// For each viewbox, finds the patient's media item whose Id equals the viewbox's
        /// AssociatedImageGuid, downloads it as TIFF, converts it to PNG, and builds both an
        /// ImageInfo for the acquisition session and a SidexisImageInfo marked as stored and linked
        /// to this viewset. Viewboxes without matching media, media without acquisition info, and
        /// failed downloads are skipped.
        /// </summary>
        private async Task<bool> GetImageListsForViewsetAsync(string patientId, ViewsetInstance viewsetInstance)
        {
            Log.Debug($"GetImageListsForViewset with patientId {patientId}");
            List<ImageInfo> images = new List<ImageInfo>();
            List<SidexisImageInfo> sidexisImages = new List<SidexisImageInfo>();
            //http://localhost/REST_API/V1/Media/31002019154501714
            var mediaList = await _sidexisApiHelper.GetMediaList(patientId);

            for (int i = 0; i < viewsetInstance.Viewboxes.Length; i++)
            {
                var viewbox = viewsetInstance.Viewboxes[i];
                // A null media list matches nothing, so then no viewbox produces an image.
                var media = mediaList?.FirstOrDefault(m => m.Id == viewbox?.AssociatedImageGuid);
                if (media != null)
                {
                    Log.Debug($"Found matching media {media.Id} for viewbox {viewbox.OrderPosition}");
                    var mediaGuid = media.Id.ToString();

                    // 5.2) Read the media additional information from the MediaInfo AcquisitionInfoUrl
                    var acquisitionInfo = await _sidexisApiHelper.GetAcquisitionInfo(media.AcquisitionInfoUrl);

                    // 5.3) Display the image by protecting the Media Acquisition Info URL (e.g.,
                    //      http://localhost/REST_API/V1/Media/6/acquisitioninfo) with the parameter "format"
                    //      of "jpg", "gif", "tiff" or “png”                    
                    if (acquisitionInfo != null)
                    {
                        // TIFF is requested so that BitmapFrame can decode the file for the PNG
                        // conversion below.
                        var format = "tiff";

                        // Adds or replaces the format query parameter, for example ".../Media/6"
                        // becomes ".../Media/6?format=tiff".
                        var mediaUrl = AddImageUrlFormat(media.Url, format);

                        // The downloaded file is named after the media id inside the session's
                        // image folder, so a later StoreImage for the same id finds the PNG under
                        // the same name.
                        var webFileName = $"{_acquisitionSession.ImageFolderUrl}{mediaGuid}.{format}";
                        var fileName = _webHostMapper.MapUrlToPhysicalPath(webFileName);

                        if (await _sidexisApiHelper.DownloadFile(mediaUrl, fileName))
                        {
                            // Convert the image to png file so that it can be displayed...
                            var pngFileName = fileName.Replace($".{format}", ".png");
                            // The PNG takes the TIFF's physical path with ".tiff" replaced by
                            // ".png"; FileMode.Create overwrites an earlier conversion.
                            using (var stream = new FileStream(pngFileName, FileMode.Create))
                            {
                                // OnLoad decodes the whole TIFF into memory when the frame is
                                // created, before the encoder writes the PNG.
                                var frame = BitmapFrame.Create(new Uri(fileName), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                                var encoder = new PngBitmapEncoder { Frames = { frame } };
                                encoder.Save(stream);
                                Log.Info($"Converted image to PNG as {pngFileName}");
                            }
                            // Only the first filter info is used; binning comes from Supreme or
                            // Select filter parameters and keeps its default for any other filter
                            // type.
                            var selectedFilterInfo = acquisitionInfo.ImageProcessingHints?.FilterInfos?.FirstOrDefault();
                            var acqInfo = new AcquisitionInfo();
                            var supremeFilterParam =
                                selectedFilterInfo?.FilterParameter as SidexisFilterInfo.SupremeFilterParam;
                            if (supremeFilterParam != null)
                            {
                                // The Sidexis binning value is cast numerically onto BinningMode,
                                // so both enums must keep matching numbers.
                                acqInfo.Binning = (BinningMode)supremeFilterParam.Binning;
                            }
                            else if (selectedFilterInfo?.FilterParameter as
                                SidexisFilterInfo.SelectFilterParam is SidexisFilterInfo.SelectFilterParam
                                selectFilterParam)
                            {
                                acqInfo.Binning = (BinningMode)selectFilterParam.Binning;
                            }
                            // Add the image to the session
                            images.Add(new ImageInfo
                            {
                                Id = mediaGuid,
                                ImagePreviewPhysicalPath = pngFileName,
                                ImagePhysicalPath = pngFileName,
                                ExposureInfo = acquisitionInfo.ExposureQuality != null ? new Evvovik.Melretra.SidexisPlugin.Types.Acquisition.ExposureQuality
                                {
                                    Min = -1,
                                    Max = 1,
                                    Low = acquisitionInfo.ExposureQuality.Low,
                                    High = acquisitionInfo.ExposureQuality.High,
                                    Optimum = acquisitionInfo.ExposureQuality.Optimum,
                                    Value = acquisitionInfo.ExposureQuality.Value
                                } : null,
                                LutInfo = selectedFilterInfo?.FilterParameter?.LutTransform,
                                AcquisitionInfo = acqInfo
                            });
                            // The ImageInfo above fixes the exposure scale to the range -1 to 1
                            // and points both preview and full paths at the PNG. This record uses
                            // the media id as both ImageId and MediaGuid, is marked stored and
                            // linked to the viewset, and so counts toward TotalStored.
                            sidexisImages.Add(new SidexisImageInfo()
                            {
                                ImageId = mediaGuid,
                                MediaGuid = mediaGuid,
                                Rotation = 0,
                                AnatomicRegions = media.AnatomicRegions.ToList(),
                                FilterInfo = selectedFilterInfo,
                                AccumulatedAcquisitionInfo = acquisitionInfo,
                                IsStored = true,
                                IsStoring = false,
                                AssociatedViewsetGuid = viewsetInstance.Guid
                            });
                        }
                        else
                        {
                            // The viewbox is left without an image in the session; the loop
                            // continues with the next viewbox.
                            Log.Error($"Cannot retrieve media image - using Sidexis url {mediaUrl}");
                        }
                    }
                }
            }
            // Images are handed over only when the acquisition session also accepts images;
            // otherwise both lists are dropped and the tracked records stay unchanged, yet true is
            // still returned.
            var sessionProvider = _acquisitionSession as IAcquisitionSessionImageProvider;
            if (sessionProvider != null)
            {
                Log.Info($"Adding {images.Count} image(s) to session");
                // Each restored record is kept in memory and written to its own JSON file.
                images.ForEach(i => sessionProvider.AddImage(i));
                sidexisImages.ForEach(i =>
                {
                    _sidexisImages.Add(i);
                    SerializeImageInfo(i);
                });
            }
            return true;
        }
        private string AddImageUrlFormat(string url, string format)
        {
            // Existing query parameters are kept; only "format" is set.
            var uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["format"] = format;
            uriBuilder.Query = query.ToString();
            return uriBuilder.ToString();
        }
        public async Task DeleteViewset()
        {
            // Only a Sidexis-backed instance is deleted remotely; the Viewset property itself is
            // left as it is.
            if (!_singleImageViewsetFactory.IsSingleImageViewset(Viewset))
            {
                await _sidexisApiHelper.DeleteViewsetInstance(Viewset.Guid);
            }
        }
        /// <summary>
        /// Update a ViewsetInstance
        /// </summary>
        /// <param name="updateViewsetInfo"></param>
        /// <returns></returns>
        public async Task<ViewsetInstance> UpdateViewset(List<UpdateViewsetInfo> updateViewsetInfo)
        {
            // No viewset yet means nothing to update, so null is returned and nothing is written.
            if (Viewset == null)
            {
                Log.Warn("Attempt to UpdateViewset with null viewset");
                return null;
            }

            // Each change names a viewbox by OrderPosition and an image id. Unknown positions are
            // skipped with an error; an unknown image id clears the viewbox; an image without a
            // MediaGuid aborts the update with HTTP 500 before anything is sent to Sidexis.
            if (!_singleImageViewsetFactory.IsSingleImageViewset(Viewset))
            {
                Log.DebugFormat("UpdateViewset with {0} changes for viewset instance id: {1}", updateViewsetInfo.Count, Viewset.Guid);
                List<SidexisImageInfo> attachedImages = new List<SidexisImageInfo>();
                foreach (var viewsetInfo in updateViewsetInfo)
                {
                    var viewbox = Viewset.Viewboxes.FirstOrDefault(vb => vb.OrderPosition == viewsetInfo.OrderPosition);
                    if (viewbox == null)
                    {
                        Log.ErrorFormat("Cannot find viewbox with order position: {0}", viewsetInfo.OrderPosition);
                        continue;
                    }
                    var img = GetImage(viewsetInfo.ImageId);
                    if (img != null && string.IsNullOrEmpty(img.MediaGuid))
                    {
                        Log.Error($"Cannot update viewbox {viewbox.OrderPosition} with image id {img.ImageId} because it has not been saved yet!");
                        throw new HttpResponseException(new HttpResponseMessage()
                        {
                            StatusCode = HttpStatusCode.InternalServerError,
                            ReasonPhrase = $"Cannot update viewbox {viewbox.OrderPosition} with image id {img.ImageId} because it has not been saved yet!"
                        });
                    }
                    if (img != null)
                    {
                        attachedImages.Add(img);
                    }
                    // For example, an ImageId not found in the tracked records sets
                    // AssociatedImageGuid to null, emptying that viewbox in Sidexis.
                    viewbox.AssociatedImageGuid = img != null ? Guid.Parse(img.MediaGuid) : default(Guid?);
                }
                // Marks the session as storing while the instance is sent to Sidexis; the finally
                // block resets it even if the update throws.
                IsStoringViewset = true;
                try
                {
                    // GetResult rethrows a failed update inside the continuation, so images are
                    // linked and saved only after a successful update, and the failure reaches the
                    // catch block through the await.
                    await _sidexisApiHelper.UpdateViewsetInstance(Viewset).ContinueWith(task =>
                    {
                        task.GetAwaiter().GetResult();
                        if (task.IsCompleted)
                        {
                            Log.Info("Viewset updated, adjusting SidexisImageInfo for associated images...");
                            attachedImages?.ForEach(sidexisImageInfo =>
                            {
                                sidexisImageInfo.AssociatedViewsetGuid = Viewset.Guid;
                                SerializeImageInfo(sidexisImageInfo);
                            });
                            IsStoringViewset = false;
                            // Runs only after the images carry this viewset's Guid, because
                            // AreImagesStored depends on TotalStored, which counts only associated
                            // images.
                            AutoRecoverFromRescueState(SessionInfo?.SessionId);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    throw;
                }
                finally
                {
                    IsStoringViewset = false;
                }
            }
            else
            {
                // The single-image viewset exists only locally, so only the first change and first
                // viewbox are used and no Sidexis call is made; an image without a MediaGuid
                // clears the viewbox instead of failing.
                var img = GetImage(updateViewsetInfo[0].ImageId);
                var viewbox = Viewset.Viewboxes[0];
                viewbox.AssociatedImageGuid = img != null && !string.IsNullOrEmpty(img.MediaGuid) ? Guid.Parse(img.MediaGuid) : default(Guid?);
                if (img != null && !string.IsNullOrEmpty(img.MediaGuid))
                {
                    img.AssociatedViewsetGuid = Viewset.Guid;
                    SerializeImageInfo(img);
                }
            }
            // Save updated viewset with associated images
            SerializeViewset(Viewset);
            // Both branches reach this point after the viewset snapshot has been rewritten with
            // the new associations.
            return Viewset;
        }

        public SidexisImageInfo CreateImage(SidexisImageCreateInfo imageCreateInfo)
        {
            // Only a null ImageId is rejected here; an empty id passes on and simply finds no
            // image.
            if (imageCreateInfo?.ImageId == null)
            {
                Log.Error("Missing or empty ImageId when attempting to create a SidexisImageInfo");
                return null;
            }
            // Returns the existing record when one exists; a new one is built only from an image
            // the acquisition session knows, with a default filter chosen by sensor family.
            var filterInfo = _sidexisImages.FirstOrDefault(img => img.ImageId == imageCreateInfo.ImageId);
            if (filterInfo == null)
            {
                var imageInfo = _acquisitionSession?.GetImage(imageCreateInfo.ImageId);
                if (imageInfo == null)
                {
                    Log.Error($"Image Id {imageCreateInfo.ImageId} was not found in the current session");
                    return null;
                }
                filterInfo = new SidexisImageInfo
                {
                    ImageId = imageCreateInfo.ImageId,
                    FilterInfo = CreateFilterInfo(imageInfo)
                };
                _sidexisImages.Add(filterInfo);
                // Only a newly created record is written to JSON here; the regions and filter
                // applied below stay in memory until a later save.
                SerializeImageInfo(filterInfo);
            }
            // update the anatomic regions, if any
            if (imageCreateInfo.AnatomicRegions?.Count > 0)
            {
                filterInfo.AnatomicRegions = imageCreateInfo.AnatomicRegions;
            }
            // Apply the new image filter, if any
            if (imageCreateInfo.FilterInfo != null)
            {
                filterInfo.FilterInfo = imageCreateInfo.FilterInfo;
            }
            return filterInfo;
        }

        public SidexisImageInfo GetImage(string imageId)
        {
            // Returns null when no record has this id.
            return _sidexisImages.FirstOrDefault(img => img.ImageId == imageId);
        }

        /// <summary>
        /// Store the indicated image to Sidexis as a MediaInfo object
        ///  POST /REST_API/V1/Media
        /// </summary>
        /// <param name="imageId">The image-id to store</param>
        /// <param name="imageUpdateInfo">Associated image information like filter, rotation and anatomic regions</param>
        /// <returns></returns>
        public async Task<SidexisImageInfo> StoreImage(string imageId, SidexisImageUpdateInfo imageUpdateInfo)
        {
            // Reads the image's PNG from the session folder and uploads it through
            // CreateRasterImage; on success the returned MediaGuid is recorded and the image is
            // marked stored. An upload exception is only logged, leaving the record unstored,
            // while a failure to open the file propagates after IsStoring is reset.
            Log.Debug($"Storing image {imageId}");
            var sidexisImageInfo = GetImage(imageId);
            if (sidexisImageInfo == null)
            {
                Log.Error($"Image {imageId} is not available in SidexisSession");
                return null;
            }
            var imageInfo = _acquisitionSession?.GetImage(imageId);
            if (imageInfo == null)
            {
                Log.Error($"Image Id {imageId} was not found in the current session");
                return null;
            }

            var rootFolder = _webHostMapper.MapUrlToPhysicalPath(_acquisitionSession.ImageFolderUrl);
            // The PNG is expected as "<image id>.png" in the session's image folder, the same name
            // the restore conversion produces.
            var fileName = Path.Combine(rootFolder, $"{imageInfo.Id}.png");

            sidexisImageInfo.IsStoring = true;
            Log.Info($"Reading image from file {fileName}");
            try
            {
                using (FileStream imageStreamSource = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var decoder = new PngBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    BitmapSource imageSource = decoder.Frames[0];
                    // Freezing makes the bitmap immutable, so it can be used across threads once
                    // the await resumes elsewhere.
                    imageSource.Freeze();
                    try
                    {
                        var mediaGuid = await _sidexisApiHelper.CreateRasterImage(SessionInfo, sidexisImageInfo, imageInfo,
                            imageSource);
                        if (!string.IsNullOrEmpty(mediaGuid))
                        {
                            Log.Info($"Image stored to sidexis successfully with guid {mediaGuid}");
                            sidexisImageInfo.MediaGuid = mediaGuid;
                            sidexisImageInfo.IsStored = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("CreateRasterImage resulted in exception.", ex);
                    }
                }
            }
            finally
            {
                // Cleared on every path so SessionInfo stops reporting storing; the record is
                // saved below even when the upload failed.
                sidexisImageInfo.IsStoring = false;
            }
            SerializeImageInfo(sidexisImageInfo);
            return sidexisImageInfo;
        }

        public async Task<SidexisImageInfo> UpdateImage(string imageId, SidexisImageUpdateInfo imageUpdateInfo)
        {
            // Only images already stored in Sidexis with a MediaGuid can be updated; others return
            // null unchanged.
            Log.Debug($"Updating image {imageId}");
            var sidexisImageInfo = GetImage(imageId);
            if (sidexisImageInfo == null)
            {
                Log.Error($"Image {imageId} is not available in SidexisSession");
                return null;
            }
            if (!sidexisImageInfo.IsStored || string.IsNullOrEmpty(sidexisImageInfo.MediaGuid))
            {
                Log.Error($"Image {imageId} cannot be updated because it has not been stored in Sidexis");
                return null;
            }

            //http://localhost/REST_API/V1/Media/938a6705-c582-4298-8145-c3b11ba8ec7d
            ImageUpdateInfo updateInfo = new ImageUpdateInfo()
            {
                Rotation = Convert.ToInt32(sidexisImageInfo?.AccumulatedAcquisitionInfo?.Rotation) + imageUpdateInfo.Rotation,
                Anatomy = imageUpdateInfo.AnatomicRegions
            };
            sidexisImageInfo.IsStoring = true;
            try
            {
                // On a false result the record keeps its old rotation and regions but is still
                // saved and returned.
                if (await _sidexisApiHelper.UpdateRasterImage(sidexisImageInfo.MediaGuid, updateInfo))
                {
                    Log.Info($"Image {imageId} successfully updated");
                    sidexisImageInfo.Rotation = imageUpdateInfo.Rotation;
                    sidexisImageInfo.AnatomicRegions = imageUpdateInfo.AnatomicRegions;
                }
                SerializeImageInfo(sidexisImageInfo);
            }
            finally
            {
                sidexisImageInfo.IsStoring = false;
            }
            return sidexisImageInfo;
        }

        public bool AreImagesStored()
        {
            // All three checks must pass: stored count equals image count, no image is being read,
            // and the acquisition session reports no more images than are tracked here.
            var id = SessionInfo.SessionId;
            // TotalStored counts only images linked to a viewset, so an uploaded but unplaced
            // image already makes this false.
            bool allStored = SessionInfo.TotalStored == SessionInfo.TotalImages;
            var latestImage = _acquisitionSession.GetImages(0, 0);
            // First check the interal state
            if (_acquisitionSession.IsReadingImage)
            {
                Log.Warn($"Session {id} is in process of acquiring a new image with State: {_acquisitionSession.Status.State}");
                allStored = false;
            }
            // Check if there is a new image in the session that has not saved to Sidexis yet.
            if (latestImage?.Count() > _sidexisImages.Count)
            {
                Log.Warn($"Session {id} contains a new image that has not been saved to Sidexis yet.");
                allStored = false;
            }
            return allStored;
        }
        private void SerializeSession(SidexisSessionInfo sidexisSessionInfo)
        {
            // Writes SidexisSessionInfo.json into the image folder; errors are logged and
            // swallowed, so a failed write never interrupts the calling operation.
            try
            {
                var webFileName = string.Format($"{_acquisitionSession.ImageFolderUrl}SidexisSessionInfo.json");
                var fileName = _webHostMapper.MapUrlToPhysicalPath(webFileName);
                sidexisSessionInfo.SaveToFile(fileName);
            } catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void SerializeImageInfo(SidexisImageInfo sidexisImageInfo)
        {
            // One file per image, named "SidexisImageInfo.<ImageId>.json", overwritten on each
            // save; errors are only logged.
            try {
                var webFileName = string.Format(_acquisitionSession.ImageFolderUrl + "SidexisImageInfo.{0}.json", sidexisImageInfo.ImageId);
                var fileName = _webHostMapper.MapUrlToPhysicalPath(webFileName);
                sidexisImageInfo.SaveToFile(fileName);
            } catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void SerializeViewset(ViewsetInstance viewset)
        {
            // A single ViewsetInstance.json per session, overwritten by every save; errors are
            // only logged.
            try
            {
                var webFileName = string.Format($"{_acquisitionSession.ImageFolderUrl}ViewsetInstance.json");
                var fileName = _webHostMapper.MapUrlToPhysicalPath(webFileName);
                viewset.SaveToFile(fileName);
            } catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private SidexisFilterInfo CreateFilterInfo(ImageInfo imageInfo)
        {
            // Picks the filter by sensor family; a missing or unknown family gives a null filter.
            switch (imageInfo.SensorInfo?.Family)
            {
                case "Select":
                    {
                        return imageInfo.CreateSelectFilterInfo(_sensorSettings?.Select ?? SensorSettings.SelectSettings.Default);
                    }
                case "Supreme":
                    {
                        return imageInfo.CreateSupreme33FilterInfo(_sensorSettings?.Supreme ?? SensorSettings.SupremeSettings.Default);
                    }
                case "Velocity":
                    {
                        return imageInfo.CreateOmegaFilterInfo(_omegaSettings ?? Evvovik.Filters.Omega.V1.Types.OmegaFilterInfo.Default);
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        private void AutoRecoverFromRescueState(string sessionId)
        {
            // Acts only in rescue state, only when the session manager reports this session as
            // abandoned and all its images are stored. Recovery runs only if the registrar is the
            // concrete DeviceRegistrar, and it is not awaited, so this method returns before
            // recovery completes.
            if (_deviceRegistrar.DeviceState == DeviceState.rescue)
            {
                Log.Warn("Software is in Rescue state. Checking session for automatic recovery...");
                if (_sidexisSessionManager.GetAbandonedSession(sessionId) != null)
                {
                    if (AreImagesStored())
                    {
                        Log.Info("All session data are saved, removing Rescue state.");
                        (_deviceRegistrar as DeviceRegistrar)?.RecoverDeviceAndRegister(DeviceState.available).ContinueWith(task =>
                        {
                            // A faulted or cancelled recovery is not logged here, and the device
                            // stays in rescue state.
                            if (task.IsCompleted && !task.IsFaulted)
                            {
                                Log.Info("Rescue state successfully recovered automatically.");
                            }
                        });
                    }
                    else
                    {
                        Log.Warn("Unsaved session data remains, leaving software in Rescue state.");
                    }
                }
                else
                {
                    Log.Warn($"Session {sessionId} is not marked for rescue.");
                }
            }
        }
    }
}
