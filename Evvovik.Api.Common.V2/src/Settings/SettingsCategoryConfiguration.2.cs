/*
 * Typed settings category: the constructor throws on a blank display name, any null callback or a
 * negative order hint, then fills the base properties.
 */
using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.Settings
{
    public sealed class SettingsCategoryConfiguration<TView> : SettingsCategoryConfiguration
		where TView: UIElement
	{
	    public SettingsCategoryConfiguration(SettingsScope scope, string displayName, int orderHint, Func<ISettingsContentController, TView> viewFactory, Action<TView> onSettingsSaving, Action<TView> onSettingsLoaded)
		{
		    Assertion.NotNullOrWhiteSpace(displayName, "displayName");
		    Assertion.NotNull(viewFactory, "viewFactory");
		    Assertion.NotNull(onSettingsSaving, "onSettingsSaving");
		    Assertion.NotNull(onSettingsLoaded, "onSettingsLoaded");
		    Assertion.IsTrue(orderHint >= 0, "orderHint >= 0");

		    // The callbacks are wrapped to take UIElement and cast back to TView, so an element
		    // that is not a TView throws InvalidCastException when invoked.
		    GetSettingsForStorage = view => onSettingsSaving((TView)view);
		    OnSettingsLoaded = view => onSettingsLoaded((TView)view);
		    Scope = scope;
		    DisplayName = displayName;
		    OrderHint = orderHint;
		    ViewFactory = viewFactory;
		}
	}
}
