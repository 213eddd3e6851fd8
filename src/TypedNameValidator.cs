/*
 * A WPF validation rule that rejects a null, empty or whitespace value only when its
 * ReportTableCell is marked IsTyped; every other value passes.
 */
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using System.Globalization;
using System.Windows.Controls;

namespace SampleApp
{
    public class TypedNameValidator : ValidationRule
    {
        ReportTableCell tableCell = null;
        public TypedNameValidator(ReportTableCell reportTableCell)
        {
            tableCell = reportTableCell;
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // tableCell is read only after the value proves empty, so a null cell causes an error
            // only in that case.
            if ((value == null || string.IsNullOrWhiteSpace(value.ToString())) && tableCell.IsTyped)
            {
                return new ValidationResult(false, "Laukas turi būti užpildytas!");
            }

            return ValidationResult.ValidResult;
        }
    }
}
