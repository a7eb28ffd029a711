/*
 * Non-generic base for settings categories, so categories with different view types can be handled
 * alike through UIElement; subclasses fill the properties through protected setters.
 */
using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.Settings
{
    public abstract class SettingsCategoryConfiguration
	{
	    protected internal SettingsCategoryConfiguration()
		{
		}

        public SettingsScope Scope { get; protected set; }

        public string DisplayName { get; protected set; }

        public int OrderHint { get; protected set; }

        public Func<ISettingsContentController, UIElement> ViewFactory { get; protected set; }

	    public Action<UIElement> GetSettingsForStorage { get; protected set; }

	    public Action<UIElement> OnSettingsLoaded { get; protected set; }
	}
}
