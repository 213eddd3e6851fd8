using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace SampleApp.Helper
{
    /// <summary>
    /// Data row column for datagrid representation of DataTable
    /// </summary>
   public class DataRowColumn : DataGridTemplateColumn 
    {
       /// <summary>
       /// Constructor
       /// </summary>
       /// <param name="column"></param>
        public DataRowColumn( string column)
        {
            ColumnName = column;
        }

        /// <summary>
        /// Column name
        /// </summary>
        public string ColumnName
        {
            get;
            private set;
        }

        public string Caption { set; get; }


        /// <summary>
        /// Generates cells for data grid from data rows
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement ret = null;
            // Get the DataRowView
            if (dataItem is DataRowView)
            {
                // Get the Data Row
                DataRowView rowView = (DataRowView)dataItem;
                object data = rowView[ColumnName];
                // The cell's DataContext becomes the single column value, so the template binds to
                // a ReportTableCell rather than the whole row.
                cell.DataContext = data;
                ret = base.GenerateElement(cell, data);
                // The "Straipsniai" column is never locked or greyed, whatever its value holds.
                if (ColumnName != "Straipsniai")
                {
                    if (data is ReportTableCell)
                    {
                        ReportTableCell comp = (ReportTableCell)data;
                        cell.IsEnabled = comp.IsEnabled;
                        // Locked cells get a new gray brush each time; enabled cells keep their
                        // style background because none is assigned.
                        if (comp.IsEnabled == false)
                        {
                            cell.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);

                        }
                    }
                }
            }
            return ret;
        }
    }
}
