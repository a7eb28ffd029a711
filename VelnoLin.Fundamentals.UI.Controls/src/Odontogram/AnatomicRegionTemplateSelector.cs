/*
 * Picks the item template for a region by its quadrant, matching the panel's layout. Quadrant 2
 * gets the right-top template, 3 right-bottom and 4 left-bottom; 1 or any other non-negative
 * number gets left-top.
 */
using VelnoLin.Fundamentals.UI.Controls.Odontogram.Model;
using System.Windows;
using System.Windows.Controls;

namespace VelnoLin.Fundamentals.UI.Controls.Odontogram
{
    public class AnatomicRegionTemplateSelector: DataTemplateSelector
    {
        #region Overrides

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if(!(item is OdontogramAnatomicRegion anatomicRegion)
                || !(container is FrameworkElement element))
            {
                return base.SelectTemplate(item, container);
            }
            
            int quadrantNumber = anatomicRegion.LogicalName.GetToothQuadrantNumber();

            // Non-tooth regions (-1) fall back to the base selector, as do items that aren't
            // regions or lack a FrameworkElement container.
            if (quadrantNumber < 0)
            {
                return base.SelectTemplate(item, container);
            }

            ComponentResourceKey resourceKeyName = SharedResources.OdontogramLeftTopItemTemplateKey;

            if (quadrantNumber == 2)
            {
                resourceKeyName = SharedResources.OdontogramRightTopItemTemplateKey;
            }
            else if (quadrantNumber == 3)
            {
                resourceKeyName = SharedResources.OdontogramRightBottomItemTemplateKey;
            }
            else if (quadrantNumber == 4)
            {
                resourceKeyName = SharedResources.OdontogramLeftBottomItemTemplateKey;
            }

            // The lookup walks up from the container; a missing resource, or one that isn't a
            // template, yields null.
            return element.TryFindResource(resourceKeyName) as DataTemplate;
        }

        #endregion //Overrides
    }
}
