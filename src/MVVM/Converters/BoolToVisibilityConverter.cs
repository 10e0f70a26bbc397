using System;
using System.Windows;
using System.Windows.Data;

namespace Garriria.RevitPlugin.MVVM.Converters;

/// <summary>
/// Maps a nullable bool to Visibility through three settable results; the XAML sets which state
/// hides or collapses.
/// </summary>
[ValueConversion(typeof(bool?), typeof(Visibility))]
public class BoolToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Defines what to do in case the boolean value is True.
    /// </summary>
    public Visibility TrueResult { get; set; }

    /// <summary>
    /// Defines what to do in case the boolean value is False.
    /// </summary>
    public Visibility FalseResult { get; set; }

    /// <summary>
    /// Defines what to do in case the boolean value is NULL.
    /// </summary>
    public Visibility NullResult { get; set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Any value that is not a bool, including null, gives NullResult.
        if (!(value is bool?)) return NullResult;
        var val = (bool?)value;
        // Only true gives TrueResult; false gives FalseResult.
        if (!val.GetValueOrDefault(false)) return FalseResult;
        return TrueResult;
    }

    /// <summary>
    /// One-way only; a TwoWay binding through this converter throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
