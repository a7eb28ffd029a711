/*
 * Describes a settings section by key, display name, icon resource key and order hint, validated
 * in the constructor and read-only afterwards.
 */
namespace Evvovik.Api.Common.V2.Settings
{
    public sealed class SettingsSectionConfiguration
    {
        public SettingsSectionConfiguration(string key, string displayName, string iconResourceKey, int orderHint)
        {
            // Name and icon key need a non-whitespace character and orderHint must be 0 or more;
            // Key is not checked.
            Assertion.NotNullOrWhiteSpace(displayName, "displayName");
            Assertion.NotNullOrWhiteSpace(iconResourceKey, "iconResourceKey");
            Assertion.IsTrue(orderHint >= 0, "orderHint >= 0");

            DisplayName = displayName;
            IconResourceKey = iconResourceKey;
            OrderHint = orderHint;
            Key = key;
        }

        public string DisplayName { get; private set; }

        public string IconResourceKey { get; private set; }

        public int OrderHint { get; private set; }

        public string Key { get; private set; }
    }
}
