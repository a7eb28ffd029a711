using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Evvovik.Api.Common.V2.UiControls
{
    /// <summary>
    /// Represents the SIDEXIS 4 Toolbar.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class AccordionControl : ContentControl
    {
        /// <summary>
        /// We need an itemscontrol, the owner of this control provides his own itemscontrol
        /// </summary>
        public static Func<ItemsControl> InnerControlFactory;

        /// <summary>
        /// The inner ItemsControl which server as the backend for everything
        /// </summary>
        private readonly ItemsControl _itemsControl;

        /// <summary>
        /// Initializes the SIDEXIS 4 toolbar control.
        /// </summary>
        public AccordionControl()
        {
            // Initialize control
            Children = new List<AccordionItem>();

            // InnerControlFactory must be set before any AccordionControl is built; if it is null,
            // this line throws NullReferenceException.
            _itemsControl = InnerControlFactory();

            Content = _itemsControl;

            // Items are copied only when the control is loaded, because XAML fills Children after
            // the constructor has run.
            Loaded += OnLoaded;
        }

        // ------------------------------------------------------------------------------

        /// <summary>
        /// Gets or sets the childs.
        /// </summary>
        /// <value>The childs.</value>
        public List<AccordionItem> Children { get; set; }

        /// <summary>
        /// Runs once; items added to Children after the first load never reach the inner control.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unsubscribes first so that reloading the control does not add the items again.
            Loaded -= OnLoaded;

            foreach (AccordionItem accordionItem in Children)
            {
                _itemsControl.Items.Add(accordionItem);
            }
        }
    }
}
