/*
 * The non-generic ToolInfo exposes tool metadata through UIElement-typed delegates, and
 * ToolInfo<T> fills it from a typed view factory and close action.
 */
using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.ToolsArea
{
    public abstract class ToolInfo
    {
        public Guid SectionKey { get; protected set; }

        public Uri Icon { get; protected set; }

        public string DisplayName { get; protected set; }

        public int OrderHint { get; protected set; }

        public Func<UIElement> ViewFactory { get; protected set; }

        public Action<UIElement> CloseView { get; protected set; }
    }

    public class ToolInfo<T> : ToolInfo
        where T : UIElement
    {
        public ToolInfo(Guid sectionKey, string displayName, int orderHint, Func<T> viewFactory, Action<T> closeView, Uri icon = null)
        {
            Icon = icon;
            SectionKey = sectionKey;
            DisplayName = displayName;
            OrderHint = orderHint;
            ViewFactory = viewFactory;
            // Wrapped to take a UIElement, so passing something that is not a T throws
            // InvalidCastException; viewFactory needs no wrapper because Func<T> converts
            // covariantly.
            CloseView = v => closeView((T) v);
        }
    }
}
