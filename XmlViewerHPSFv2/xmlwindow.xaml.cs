/*
 * Value converter that returns the reciprocal of a double in both directions; for example, 2.0
 * becomes 0.5 and 0.5 becomes 2.0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Automation;
using System.Windows.Xps.Packaging;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace XmlViewerHPSFv2
{
    internal class InvertValue : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            Double src = (Double)value;
            // A zero input yields positive infinity rather than an exception.
            src = 1 / src;

            return src;
        }
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                Double src = (Double)value;
                src = 1 / src;

                return src;
            }
            catch
            {
                // Reached when value is null or not a boxed double; the fallback is the int 0, not
                // a double.
                return 0;
            }
        }
    }
}
