/*
 * Lets XAML bind an HTML string to a WebBrowser through an attached property, since the browser's
 * content is set by a method call rather than a bindable property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    public static class StringHTMLAttachedProperties
    {
        #region HTMLString

        /// <summary>
        /// The default value is null, and every change routes through OnHTMLStringChanged.
        /// </summary>
        public static readonly DependencyProperty HTMLStringProperty =
            DependencyProperty.RegisterAttached("HTMLString", typeof (string), typeof (StringHTMLAttachedProperties),
                                                new PropertyMetadata(null, OnHTMLStringChanged));

        public static string GetHTMLString(DependencyObject obj)
        {
            return (string) obj.GetValue(HTMLStringProperty);
        }

        public static void SetHTMLString(DependencyObject obj, string value)
        {
            obj.SetValue(HTMLStringProperty, value);
        }

        /// <summary>
        /// The value is pushed into the browser each time the property changes.
        /// </summary>
        private static void OnHTMLStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var webBrowser = d as WebBrowser;
            var html = e.NewValue as string;

            // A null or empty string makes no NavigateToString call, so the browser keeps whatever
            // it last showed.
            if (!string.IsNullOrEmpty(html))
                webBrowser.NavigateToString(html);
        }

        #endregion HTMLString
    }
}
