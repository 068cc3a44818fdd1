/*
 * Converts a string resource key into the matching entry from the application's resource
 * dictionary, for use in bindings.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace QuanoTix;

public class StringToResourceColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any non-string value, or a key missing from the resources, falls back to white. A null
        // value also falls back.
        if (value is string key && Application.Current.Resources.TryGetValue(key, out var color))
        {
            return color;
        }
        return Colors.White;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
