namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds a filter parameter definition.
    /// </summary>
    /// <typeparam name="T">Specifies value type of the parameter.</typeparam>
    public class FilterParameter<T> : FilterParameterBase
    {
        /// <summary>
        /// Initializes new instance of the <see cref="FilterParameter{T}"/>.
        /// </summary>
        /// <param name="key">Parameter key (must be unique within filter).</param>
        /// <param name="displayText">Display text (may not be null).</param>
        /// <param name="defaultValue">Optional default value.</param>
        /// <param name="parameterValue">Optional parameter value (if not set, default value will be set as parameter value).</param>
        public FilterParameter(string key, string displayText, T defaultValue = default(T), T parameterValue = default(T))
        {
            this.Key = key;
            this.DisplayText = displayText;
            this.DefaultValue = defaultValue;

            // For a reference or nullable T, a null value falls back to the default. For a
            // non-nullable value type such as int, the comparison is never true, so an explicit 0
            // or false is kept as given and is not replaced by the default.
            this.Value = (parameterValue == null) ? defaultValue : parameterValue;
        }

        /// <summary>
        /// Display text for this parameter.
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// Parameter value.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Default value.
        /// </summary>
        public T DefaultValue { get; private set; }

        /// <summary>
        /// Key identifier for this parameter.
        /// </summary>
        public string Key { get; private set; }
    }
}
