/*
 * A one-way WPF converter that multiplies a double source value by its converter parameter; for
 * example, 800 with parameter "0.25" gives 200.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace IxvaVia.General
{
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Double val = (Double)value;
            // Parsed with the invariant culture, so the parameter uses a dot as decimal separator
            // even under the fr-FR UI culture. A missing parameter or a non-double value throws.
            Double para = Double.Parse(parameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            return val * para;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
