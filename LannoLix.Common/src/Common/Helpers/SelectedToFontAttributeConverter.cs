/*
 * Binding converter that makes text bold for true, and gives no attributes for false or any
 * non-bool value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
    public class SelectedToFontAttributeConverter : IValueConverter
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
                    return FontAttributes.Bold;
                }

                return FontAttributes.None;
            }

            return FontAttributes.None;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // One-way only. Writing back through this converter throws.
            throw new NotImplementedException();
        }
    }
}
