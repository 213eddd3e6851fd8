using System.Linq;

namespace SampleApp.ViewModels.XBRLWcfReportService.ReportService
{
    /// <summary>
    /// Client-side part of the cell: editing marks the cell's document modified.
    /// </summary>
    public partial class ReportTableCell
    {
        private string valueBeforeEdit;

        /// <summary>The document that holds the cell; not sent to the service.</summary>
        internal DataGridDocumentViewModel Document { get; set; }

        public void BeginEdit()
        {
            valueBeforeEdit = Value;
        }

        public void EndEdit()
        {
            if (valueBeforeEdit != Value && Document != null)
                Document.IsModified = true;
        }

        /// <summary>The metric member of the cell, or null for a cell that holds no fact.</summary>
        internal ExplicitMember Metric
        {
            get { return DomainMemberList == null ? null : DomainMemberList.SelectMany(m => m.Value).FirstOrDefault(m => m.IsMetric); }
        }

        internal ReportTableCell Copy(DataGridDocumentViewModel document)
        {
            ReportTableCell cell = (ReportTableCell)MemberwiseClone();
            cell.PropertyChanged = null;
            cell.Document = document;
            return cell;
        }
    }
}
