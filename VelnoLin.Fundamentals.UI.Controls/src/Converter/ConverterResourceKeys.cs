/*
 * Publishes the key that resource dictionaries use to register and look up the multiply converter.
 */
namespace VelnoLin.Fundamentals.UI.Controls.Converter
{
    using System.Windows;

    public class ConverterResourceKeys
    {
        public static readonly ComponentResourceKey MultiplyConverterKey =
            new ComponentResourceKey(typeof(ConverterResourceKeys),
                new object());
    }
}
