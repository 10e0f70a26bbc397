/*
 * Attached string property that shows its value in a WebBrowser as HTML markup by calling
 * NavigateToString each time the value changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garriria.RevitPlugin.MVVM;

internal static class WebBrowserHtmlSourceExtension
{
    public static readonly DependencyProperty HtmlSourceProperty =
            DependencyProperty.RegisterAttached("HtmlSource", typeof(string), typeof(WebBrowserHtmlSourceExtension), new UIPropertyMetadata(null, new PropertyChangedCallback(HtmlSourcePropertyChanged)));

    #region GET set
    public static string GetHtmlSource(DependencyObject element)
    {
        return (string)element.GetValue(HtmlSourceProperty);
    }

    public static void SetHtmlSource(DependencyObject element, object value)
    {
        element.SetValue(HtmlSourceProperty, value);
    }

    #endregion

    /// <summary>
    /// changes the browser source to HTML string
    /// </summary>
    /// <param name="target"></param>
    /// <param name="e"></param>
    public static void HtmlSourcePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        var browser = target as WebBrowser;
        if (browser == null) return;
        // A null or empty value returns early, so the browser keeps showing the last page instead
        // of being cleared.
        if (e.NewValue == null || string.IsNullOrEmpty(e.NewValue.ToString())) return;
        browser.NavigateToString(e.NewValue == null ? "" : e.NewValue.ToString());
    }

}
