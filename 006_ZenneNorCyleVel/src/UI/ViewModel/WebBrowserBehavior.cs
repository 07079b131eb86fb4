/*
 * Gives WebBrowser a bindable attached property, because WebBrowser.Source is not a dependency
 * property. A string or Uri set on the attached property becomes the browser's Source.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public static class WebBrowserBehavior
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(object), typeof(WebBrowserBehavior), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static object GetBindableSource(DependencyObject obj)
        {
            return obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, object value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // On any element other than a WebBrowser, the change is ignored.
            var browser = o as WebBrowser;
            if (browser == null) return;

            Uri myUri = null;

            // A null, blank or whitespace string, or a value of any other type, sets Source to
            // null. A non-blank string must be an absolute URI, or the Uri constructor throws.
            if (e.NewValue is string)
            {
                var uri = e.NewValue as string;
                myUri = string.IsNullOrWhiteSpace(uri) ? null : new Uri(uri);
            }
            else if (e.NewValue is Uri)
            {
                myUri = e.NewValue as Uri;
            }

            browser.Source = myUri;
        }
    }
}
