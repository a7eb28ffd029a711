/*
 * Default size and resize limits for a floating window, taken from optional constructor arguments
 * and read-only afterwards.
 */
namespace Evvovik.Api.Common.V2.Shell
{
    public class DefaultFloatingWindowConfiguration
    {
        /// <summary>
        /// With no arguments the window is resizeable, 600 high and 300 wide, with limits from 200
        /// by 200 up to 2000 high and 1400 wide; no value is checked against another.
        /// </summary>
        public DefaultFloatingWindowConfiguration(
            bool isWindowResizeable = true,
            int height = 600,
            int width = 300,
            int floatingMinHeight = 200,
            int floatingMinWidth = 200,
            int floatingMaxHeight = 2000,
            int floatingMaxWidth = 1400)
        {
            IsWindowResizeable = isWindowResizeable;
            Height = height;
            Width = width;
            FloatingMinHeight = floatingMinHeight;
            FloatingMinWidth = floatingMinWidth;
            FloatingMaxHeight = floatingMaxHeight;
            FloatingMaxWidth = floatingMaxWidth;
        }

        public bool IsWindowResizeable { get; private set; }

        public int Height { get; private set; }

        public int Width { get; private set; }

        public int FloatingMinHeight { get; private set; }

        public int FloatingMinWidth { get; private set; }

        public int FloatingMaxHeight { get; private set; }

        public int FloatingMaxWidth { get; private set; }
    }
}
