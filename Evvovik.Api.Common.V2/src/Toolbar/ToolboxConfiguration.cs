using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.Toolbar
{
    /// <summary>
    /// Provides metadata about a toolbox that will be shown when 
    /// </summary>
    public class ToolboxConfiguration
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ToolboxConfiguration"/> class
        /// </summary>
        public ToolboxConfiguration(string title, Func<UIElement, UIElement> viewFactory)
        {
            // Neither value is checked; the factory receives a UIElement and returns the toolbox
            // view.
            Title = title;
            ViewFactory = viewFactory;
        }

        /// <summary>
        /// The title which is shown to the user 
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The toolbox view factory
        /// </summary>
        public Func<UIElement, UIElement> ViewFactory { get; }
    }
}
