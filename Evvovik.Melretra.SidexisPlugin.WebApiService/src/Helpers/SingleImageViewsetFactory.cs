/*
 * Builds and recognizes the viewset layout that holds one intraoral image from one exposure.
 * CreateTemplate produces a localized template stamped with LogicalDescriptorName.
 * IsSingleImageViewset recognizes templates only by that logical name, and CreateViewset turns
 * such a template into an instance, returning null for any other template.
 */
using log4net;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Properties;
using System;
using System.Globalization;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
    public class SingleImageViewsetFactory : ISingleImageViewsetFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SingleImageViewsetFactory));
        /// <summary>
        /// CreateTemplate writes this name and IsSingleImageViewset compares against it with
        /// ordinal string equality, so the two must stay identical.
        /// </summary>
        public string LogicalDescriptorName => "Evvovik.Melretra.SidexisPlugin.Single.Image.Exposure";

        /// <summary>
        /// Gets a value indicating whether the viewset template is a single image - single exposure viewset template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns></returns>
        public bool IsSingleImageViewset(ViewsetTemplate template)
        {
            // A null template, or one without DescriptorInfo, compares null against the name and
            // yields false.
            return template?.DescriptorInfo?.LogicalName == LogicalDescriptorName;
        }

        /// <summary>
        /// Create an instance of the single exposure + single image viewset template.
        /// </summary>
        /// <param name="locale"></param>
        /// <returns>ViewsetTemplate.</returns>
        public ViewsetTemplate CreateTemplate(string locale = "en-US")
        {
            Log.Debug("Creating an instance of Single Image Viewset Template.");

            // The invariant resource set is loaded first, so resources still holds something when
            // the locale lookup below fails.
            var resources = Resources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            try
            {
                Log.Info("Trying to retrieve resources for locale " + locale);
                // An unknown or malformed locale name makes the CultureInfo constructor throw,
                // which keeps the invariant resources. With tryParents true, a known culture that
                // has no resources of its own falls back along its parent cultures.
                var culture = new CultureInfo(locale);
                resources = Resources.ResourceManager.GetResourceSet(culture, true, true);
            }
            catch (Exception)
            {
                Log.Error($"Locale {locale} is not supported - using default resources.");
            }

            var viewset = new ViewsetTemplate
            {
                DescriptorInfo = new DescriptorInfo
                {
                    LogicalName = LogicalDescriptorName,
                    ShortName = resources.GetString("SINGLE_IMAGE_VIEWSET_DESCRIPTOR_SHORT_NAME"),
                    VerboseName = resources.GetString("SINGLE_IMAGE_VIEWSET_DESCRIPTOR_VERBOSE_NAME")
                },
                Width = 1.5,
                Height = 1,
                Viewboxes = new Viewbox []
                {
                    new Viewbox
                    {
                        // The single viewbox is centred on the 1.5 by 1 canvas: left 0.6 plus half
                        // its 0.3 width is 0.75, and top 0.35 plus 0.15 is 0.5. It has no anatomic
                        // regions, and its descriptor names stay in English whatever the locale.
                        AnatomicRegions = new string[] {},
                        DescriptorInfo = new DescriptorInfo
                        {
                            LogicalName = "Xray2D.Intraoral",
                            ShortName = "Intraoral",
                            VerboseName = "Intraoral X-ray image"
                        },
                        Top = 0.35, Left = 0.6,
                        Width = 0.3, Height = 0.3,
                        OrderPosition = 1,
                        SensorRotation = 0
                    }
                }
            };

            return viewset;
        }

        /// <summary>
        /// Create an instance of the single exposure + single image viewset template.
        /// </summary>
        /// <returns>InstanceViewset</returns>
        public ViewsetInstance CreateViewset(ViewsetTemplate template)
        {
            if (!IsSingleImageViewset(template))
            {
                return null;
            }

            Log.Info("Creating a Viewset instance for the Single Image Exposure");

            // The instance reuses the template's Viewboxes array instead of copying it, so changes
            // to its viewboxes also appear in the template.
            var viewset = new ViewsetInstance
            {
                DescriptorInfo = template.DescriptorInfo,
                Guid = Guid.Empty.ToString(),

                Height = template.Height,
                Width = template.Width,
                Viewboxes = template.Viewboxes
            };

            return viewset;
        }
    }
}
