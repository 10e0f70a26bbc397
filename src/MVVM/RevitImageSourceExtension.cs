using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Garriria.RevitPlugin.MVVM;

/// <summary>
/// Attached properties that load an Image's source from a resource embedded in the assembly that
/// defines a given type.
/// </summary>
internal static class RevitImageSourceExtension
{
    public static readonly DependencyProperty EmbededResourceSourceProperty =
            DependencyProperty.RegisterAttached("EmbededResourceSource", typeof(string), typeof(Image), new UIPropertyMetadata(null, new PropertyChangedCallback(EmbededResourceSourcePropertyChanged)));

    /// <summary>
    /// Both properties share one change callback, so the image reloads whichever of the two is set
    /// last; until the container is set nothing loads.
    /// </summary>
    public static readonly DependencyProperty EmbededResourceSourceContainerProperty =
        DependencyProperty.RegisterAttached("EmbededResourceSourceContainer", typeof(Type), typeof(Image), new UIPropertyMetadata(null, new PropertyChangedCallback(EmbededResourceSourcePropertyChanged)));


    #region GET set
    public static string GetEmbededResourceSource(DependencyObject element)
    {
        return (string)element.GetValue(EmbededResourceSourceProperty);
    }

    public static void SetEmbededResourceSource(DependencyObject element, object value)
    {
        element.SetValue(EmbededResourceSourceProperty, value);
    }

    public static Type? GetEmbededResourceSourceContainer(DependencyObject element)
    {
        return (Type?)element.GetValue(EmbededResourceSourceContainerProperty);
    }

    public static void SetEmbededResourceSourceContainer(DependencyObject element, object value)
    {
        element.SetValue(EmbededResourceSourceContainerProperty, value);
    }

    #endregion

    /// <summary>
    /// changes the image source within its current source container (loaded asm)
    /// </summary>
    /// <param name="target"></param>
    /// <param name="e"></param>
    public static void EmbededResourceSourcePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        var image = target as Image;
        if (image == null) return;
        Type? container = GetEmbededResourceSourceContainer(target);
        // Without a container type there is no assembly to search, so the image is left as it is
        // rather than cleared.
        if (container == null) return;
        var source = GetEmbededResourceSource(target);
        var assembly = System.Reflection.Assembly.GetAssembly(container);
        var assemblyResourceNames = assembly.GetManifestResourceNames().ToList();
        // The name must match a manifest resource name exactly; a blank or unknown name clears the
        // image.
        if (!string.IsNullOrWhiteSpace(source) && 
            assemblyResourceNames.Contains(source))
        {
            BitmapImage src = new BitmapImage();
            using var stream = assembly.GetManifestResourceStream(source);
            src.BeginInit();
            src.StreamSource = stream;
            // OnLoad reads the whole stream during EndInit, so the bitmap does not depend on the
            // resource stream, which is closed on return.
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.EndInit();
            image.Source = src;

            return;
        }
        image.Source = null;
    }
}
