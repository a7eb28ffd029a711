using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VelnoLin.Fundamentals.UI.Controls
{
    /// <summary>
    /// Represents an up/down control that has integer values.
    /// </summary>
    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class IntegerUpDown : NumericUpDownBase<int>
    {
        /// <summary>
        /// Initializes the <see cref="IntegerUpDown"/> class.
        /// </summary>
        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(typeof(IntegerUpDown)));

            // Defaults for this type: a step of 1, the full int range as limits, and the "D"
            // whole-number format.
            UpdatePropertyMetadata(
                typeof(IntegerUpDown),
                1,
                int.MinValue,
                int.MaxValue,
                "D");
        }

        /// <summary>
        /// Parses the specified text to a number.
        /// </summary>
        /// <param name="text">The text that should be parsed.</param>
        /// <param name="result">The result of the parsing.</param>
        /// <returns>True if the text could be parsed; otherwise false.</returns>
        protected override bool TryParse(string text, out int result)
        {
            // Parsing uses the current culture; text that is not a whole number within the int
            // range is rejected.
            return int.TryParse(text, out result);
        }

        /// <summary>
        /// Checks whether the first value is greater than the second one.
        /// </summary>
        /// <param name="valueOne">The first value.</param>
        /// <param name="valueTwo">The second value.</param>
        /// <returns>True if the first value is greater than the second one; otherwise false.</returns>
        protected override bool IsGreaterThan(int valueOne, int valueTwo)
        {
            return valueOne > valueTwo;
        }

        /// <summary>
        /// Checks whether the first value is smaller than the second one.
        /// </summary>
        /// <param name="valueOne">The first value.</param>
        /// <param name="valueTwo">The second value.</param>
        /// <returns>True if the first value is smaller than the second one; otherwise false.</returns>
        protected override bool IsSmallerThan(int valueOne, int valueTwo)
        {
            return valueOne < valueTwo;
        }

        /// <summary>
        /// Decreases the current value.
        /// </summary>
        protected override void DecreaseValue()
        {
            // This subtraction is not checked, so it relies on CanDecreaseValue having been
            // consulted first to stay within range.
            this.Value -= this.Change;
        }

        /// <summary>
        /// Checks whether the function "DecreaseValue" is allowed to be executed.
        /// </summary>
        /// <returns>Indicates whether the function "DecreaseValue" is allowed to be executed.</returns>
        protected override bool CanDecreaseValue()
        {
            try
            {
                int temporaryValue = this.Value;
                // checked makes an int overflow throw instead of wrapping, so a step past
                // int.MinValue (for example -2147483648 - 1) is caught below rather than becoming
                // a large positive value.
                temporaryValue = checked(temporaryValue - this.Change);

                // The step is refused when it would cross Minimum, even if a smaller step would
                // still fit; with Minimum 0, Value 1 and Change 2 the control cannot decrease.
                if (temporaryValue < this.Minimum)
                {
                    return false;
                }
            }
            catch
            {
                // Any failure while computing the next value, including overflow, disables the
                // decrease instead of letting it run.
                return false;
            }

            return true;
        }
        /// <summary>
        /// Checks whether the function "IncreaseValue" is allowed to be executed.
        /// </summary>
        /// <returns>Indicates whether the function "IncreaseValue" is allowed to be executed.</returns>
        protected override bool CanIncreaseValue()
        {
            try
            {
                int temporaryValue = this.Value;
                // Without checked, int.MaxValue + 1 would wrap to int.MinValue, pass the Maximum
                // test and enable a step that should be blocked.
                temporaryValue = checked(temporaryValue + this.Change);

                if (temporaryValue > this.Maximum)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Increases the current value.
        /// </summary>
        protected override void IncreaseValue()
        {
            // Like DecreaseValue, this addition is not checked and relies on CanIncreaseValue
            // having allowed the step.
            this.Value += this.Change;
        }
    }
}
