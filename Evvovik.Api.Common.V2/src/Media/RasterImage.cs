/*
 * Wraps a pixel buffer and its header with three caller-supplied functions, so the creator decides
 * how an x, y position is validated, mapped to a buffer index and turned into a Pixel. The public
 * methods only forward to those delegates and add no checks of their own.
 */
using System;

namespace Evvovik.Api.Common.V2.Media
{
    public class RasterImage
    {
        /// <summary>
        /// Supplied by the constructor's caller and never checked for null, so a null delegate
        /// fails only when its method is called.
        /// </summary>
        private readonly Func<double, double, bool> _isValidPosition;
        private readonly Func<double, double, int> _getPixelIndex;
        private readonly Func<double, double, Pixel> _getPixel;

        public RasterImage(
            Func<double, double, bool> isValidPosition,
            Func<double, double, int> getPixelIndex,
            Func<double, double, Pixel> getPixel,
            RasterImageHeader header,
            byte[] pixelData,
            double pixelSizeX,
            double pixelSizeY)
        {
            _isValidPosition = isValidPosition;
            _getPixelIndex = getPixelIndex;
            _getPixel = getPixel;

            Header = header;
            PixelData = pixelData;
            PixelSizeX = pixelSizeX;
            PixelSizeY = pixelSizeY;
        }

        public RasterImageHeader Header { get; private set; }

        public byte[] PixelData { get; private set; }

        public double PixelSizeX { get; private set; }

        public double PixelSizeY { get; private set; }

        public bool IsValidPosition(double x, double y)
        {
            return _isValidPosition(x, y);
        }

        public int GetPixelIndex(double x, double y)
        {
            return _getPixelIndex(x, y);
        }

        public Pixel GetPixel(double x, double y)
        {
            return _getPixel(x, y);
        }
    }
}
