/*
 * Turns a bound ReportTableCell into its Value string for display and passes any other value, null
 * included, through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace SampleApp.Helper
{
    /// <summary>
    /// Shows a cell as its value.
    /// </summary>
    public class FactConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ReportTableCell cell = value as ReportTableCell;
            return cell == null ? value : cell.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source as it is, so edited text never replaces the cell
            // object.
            return Binding.DoNothing;
        }
    }
}
