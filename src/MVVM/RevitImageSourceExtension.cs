/*
 * Attached properties that let XAML fill an Image from a manifest resource embedded in an
 * assembly. One property holds the resource name and the other holds a Type whose assembly is
 * searched. Both share one change callback, so the bitmap is loaded only once both values are set,
 * whichever is assigned last. A resource name that is blank or not found in that assembly clears
 * the image.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Garriria.RevitPlugin.MVVM;

internal static class RevitImageSourceExtension
{
    /// <summary>
    /// The name is compared to GetManifestResourceNames with List.Contains, so it must match one
    /// entry exactly, including case.
    /// </summary>
    public static readonly DependencyProperty EmbeddedResourceSourceProperty =
            DependencyProperty.RegisterAttached("EmbeddedResourceSource", typeof(string), typeof(Image), new UIPropertyMetadata(null, new PropertyChangedCallback(EmbeddedResourceSourcePropertyChanged)));

    /// <summary>
    /// Only the assembly that defines this Type matters; any type from the resource's assembly
    /// works.
    /// </summary>
    public static readonly DependencyProperty EmbeddedResourceSourceContainerProperty =
        DependencyProperty.RegisterAttached("EmbeddedResourceSourceContainer", typeof(Type), typeof(Image), new UIPropertyMetadata(null, new PropertyChangedCallback(EmbeddedResourceSourcePropertyChanged)));


    #region GET set
    public static string GetEmbeddedResourceSource(DependencyObject element)
    {
        return (string)element.GetValue(EmbeddedResourceSourceProperty);
    }

    public static void SetEmbeddedResourceSource(DependencyObject element, object value)
    {
        element.SetValue(EmbeddedResourceSourceProperty, value);
    }

    public static Type? GetEmbeddedResourceSourceContainer(DependencyObject element)
    {
        return (Type?)element.GetValue(EmbeddedResourceSourceContainerProperty);
    }

    public static void SetEmbeddedResourceSourceContainer(DependencyObject element, object value)
    {
        element.SetValue(EmbeddedResourceSourceContainerProperty, value);
    }

    #endregion

    /// <summary>
    /// changes the image source within its current source container (loaded asm)
    /// </summary>
    /// <param name="target"></param>
    /// <param name="e"></param>
    public static void EmbeddedResourceSourcePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        var image = target as Image;
        if (image == null) return;
        Type? container = GetEmbeddedResourceSourceContainer(target);
        // Returning here leaves any earlier Source in place, so setting the name before the
        // container loads nothing until the container is set.
        if (container == null) return;
        var source = GetEmbeddedResourceSource(target);
        var assembly = System.Reflection.Assembly.GetAssembly(container);
        // The names are checked before opening a stream, so an unknown name clears the image
        // instead of loading nothing.
        var assemblyResourceNames = assembly.GetManifestResourceNames().ToList();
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
        // Reached when the name is blank, whitespace, or not among the assembly's resources.
        image.Source = null;
    }
}
