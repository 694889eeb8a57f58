/*
 * Binding converter that maps true to the accent color at half alpha, and maps false or any
 * non-bool value to transparent.
 */
using System;
using System.Globalization;
using LannoLix.Common.Resources;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
    public class SelectedToColorConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            if (value is bool) {
                if ((bool)value) {
                    return AppConfigResources.ColorAccent.MultiplyAlpha(0.5);
                }
                
                return Color.Transparent;
            }

            return Color.Transparent;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // Conversion is one-way only. A two-way binding that writes back through this
            // converter throws.
            throw new NotImplementedException();
        }
    }
}
