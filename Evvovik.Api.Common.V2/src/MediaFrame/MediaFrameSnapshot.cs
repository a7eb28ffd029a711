/*
 * Abstract base for per-frame view snapshots, holding the frame reference, size, panning,
 * contrast, brightness, gamma, media root id and resolution that every subclass passes up through
 * the protected constructor. All properties keep public setters, so a snapshot can be changed
 * after creation.
 */
using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public abstract class MediaFrameSnapshot
    {
        /// <summary>
        /// Protected, so only subclasses construct snapshots; values are stored without checks.
        /// </summary>
        protected MediaFrameSnapshot(
            Guid referencedFrame,
            Size frameSize, 
            Vector panning, 
            double contrast, 
            double brightness, 
            double gamma,
            Guid mediaRootGuid,
            double resolution)
        {
            ReferencedFrame = referencedFrame;
            FrameSize = frameSize;
            Panning = panning;
            Contrast = contrast;
            Brightness = brightness;
            Gamma = gamma;
            MediaRootGuid = mediaRootGuid;
            Resolution = resolution;
        }

        public Guid MediaRootGuid { get; set; }

        public Guid ReferencedFrame { get; set; }

        public Size FrameSize { get; set; }

        public Vector Panning { get; set; }

        public double Contrast { get; set; }

        public double Brightness { get; set; }

        public double Gamma { get; set; }

        public double Resolution { get; set; }
    }
}
