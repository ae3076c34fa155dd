/*
 * Binds a boolean to one enum value named by the converter parameter. Convert compares the two as
 * text, and ConvertBack parses the parameter into the target enum.
 */
using System;
using System.Windows.Data;

namespace VelmeTo;

public class EnumToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value?.ToString() == parameter?.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A false value leaves the source unchanged, so only a control becoming true writes an
        // enum value.
        if ((bool)value == false)
        {
            return Binding.DoNothing;
        }

        return Enum.Parse(targetType, parameter.ToString());
    }
}
