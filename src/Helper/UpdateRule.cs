/*
 * Finds the ReportTableCell behind a binding and rejects it when it is typed and its Value is
 * null, empty or whitespace; every other value, including anything that is not a cell, passes.
 */
using System.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace SampleApp.Helper
{
    /// <summary>
    /// Runs on the updated value: a typed cell may not be left blank.
    /// </summary>
    public class UpdateRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            BindingExpression expression = value as BindingExpression;
            DataRowView row = expression == null ? null : expression.ResolvedSource as DataRowView;
            // A DataRowView source yields the cell stored in its column under the bound property
            // name; otherwise the value itself is tried as a cell.
            ReportTableCell cell = row == null ? value as ReportTableCell : row[expression.ResolvedSourcePropertyName] as ReportTableCell;
            if (cell != null && cell.IsTyped && string.IsNullOrWhiteSpace(cell.Value))
                return new ValidationResult(false, "Laukas turi būti užpildytas!");
            return ValidationResult.ValidResult;
        }
    }
}
