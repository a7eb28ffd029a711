/*
 * Publishes the key for the image content template; a fresh object as its id makes the key unique.
 */
namespace VelnoLin.Fundamentals.UI.Controls.ContentSelectControl
{
    using System.Windows;

    public static class ContentSelectResourceKeys
    {
        public static readonly ComponentResourceKey ImageTemplateKey =
            new ComponentResourceKey(typeof(ContentSelectResourceKeys),
                new object());
    }
}
