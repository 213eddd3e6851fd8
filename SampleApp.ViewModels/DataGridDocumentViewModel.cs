using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SampleApp.ViewModels.Commands;
using SampleApp.ViewModels.Commands.Lib;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace SampleApp.ViewModels
{
    /// <summary>
    /// One opened or new report. Each of its tables is a DataTable of ReportTableCells: the
    /// first column (Straipsniai) holds the row's label or, in an open table, its typed key;
    /// one column follows for each X ordinate; the last (ZAxis) holds the row's open Z member.
    /// Row 0 of an open table is the template of the rows the user adds.
    /// </summary>
    public class DataGridDocumentViewModel : INotifyPropertyChanged
    {
        public const string RowHeaderColumn = "Straipsniai";
        public const string ZAxisColumn = "ZAxis";

        private readonly IDialogProvider dialogProvider;
        private string filePath;
        private bool isModified;
        private ReportTable selectedTable;

        public DataGridDocumentViewModel(IDialogProvider dialogProvider, IEnumerable<ReportTable> reportTables)
        {
            this.dialogProvider = dialogProvider;
            ReportTables = reportTables.ToList();
            Tables = new DataSet();
            foreach (ReportTable table in ReportTables)
                Tables.Tables.Add(CreateDataTable(table));
            selectedTable = ReportTables.FirstOrDefault();
            AddRowCommand = new RelayCommand(AddRow);
            DeleteRowCommand = new RelayCommand(DeleteRow);
            AddZMemberCommand = new RelayCommand(AddZMember);
        }

        public string ReportCode { get; set; }
        public string TemplateName { get; set; }
        public string PeriodDescription { get; set; }
        public string DateValue { get; set; }
        public string LEICode { get; set; }
        public string ReportingType { get; set; }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; OnPropertyChanged("FilePath"); OnPropertyChanged("Title"); }
        }

        public bool IsModified
        {
            get { return isModified; }
            set { isModified = value; OnPropertyChanged("IsModified"); OnPropertyChanged("Title"); }
        }

        public string Title
        {
            get { return (string.IsNullOrEmpty(FilePath) ? TemplateName : Path.GetFileName(FilePath)) + (IsModified ? "*" : ""); }
        }

        public List<ReportTable> ReportTables { get; private set; }

        /// <summary>The tables, each named by its table code.</summary>
        public DataSet Tables { get; private set; }

        public ReportTable SelectedTable
        {
            get { return selectedTable; }
            set { selectedTable = value; OnPropertyChanged("SelectedTable"); OnPropertyChanged("CurrentTable"); }
        }

        public DataTable CurrentTable
        {
            get { return selectedTable == null ? null : Tables.Tables[selectedTable.TableCode]; }
        }

        public DataRowView SelectedRow { get; set; }

        public System.Windows.Input.ICommand AddRowCommand { get; private set; }
        public System.Windows.Input.ICommand DeleteRowCommand { get; private set; }
        public System.Windows.Input.ICommand AddZMemberCommand { get; private set; }

        private DataTable CreateDataTable(ReportTable table)
        {
            DataTable dataTable = new DataTable(table.TableCode);
            dataTable.Columns.Add(RowHeaderColumn, typeof(ReportTableCell));
            foreach (Ordinate x in table.XOrdinates)
                dataTable.Columns.Add(x.OrdinateLabel.Replace(";", " "), typeof(ReportTableCell));
            dataTable.Columns.Add(ZAxisColumn, typeof(ReportTableCell));
            if (table.IsOpenRows)
                dataTable.Rows.Add(NewRow(table, "", null, null));
            else if (!table.IsOpenZ)
                foreach (Ordinate y in table.YOrdinates)
                    dataTable.Rows.Add(NewRow(table, y.OrdinateCode, y.OrdinateLabel, null));
            return dataTable;
        }

        /// <summary>
        /// The items of a row: its header cell, a copy of the table's cell of that row for each
        /// column, and its Z member cell.
        /// </summary>
        private object[] NewRow(ReportTable table, string rowCode, string rowLabel, string zMember)
        {
            List<object> items = new List<object>();
            if (table.IsOpenRows)
                items.Add(new ReportTableCell { RowCode = rowCode, IsTyped = true, IsOpenCell = true, IsEnabled = true,
                    Label = table.TableCode + ";" + table.OpenRowLabel, Document = this });
            else
                items.Add(new ReportTableCell { RowCode = rowCode, Value = (zMember == null ? "" : zMember + ": ") + rowLabel.Replace(";", " "), Document = this });
            foreach (Ordinate x in table.XOrdinates)
                items.Add(table.Cells.First(c => c.RowCode == rowCode && c.ColumnCode == x.OrdinateCode).Copy(this));
            items.Add(new ReportTableCell { RowCode = rowCode, Value = zMember, Document = this });
            return items.ToArray();
        }

        /// <summary>Adds the rows of an open Z axis table under a new Z member.</summary>
        internal void AddZRows(ReportTable table, string zMember)
        {
            foreach (Ordinate y in table.YOrdinates)
                Tables.Tables[table.TableCode].Rows.Add(NewRow(table, y.OrdinateCode, y.OrdinateLabel, zMember));
        }

        /// <summary>Adds a row with the given key to an open table, made from its template row.</summary>
        internal DataRow AddOpenRow(ReportTable table, string key)
        {
            DataTable dataTable = Tables.Tables[table.TableCode];
            DataRow row = dataTable.NewRow();
            row.ItemArray = NewRow(table, "", null, null);
            ((ReportTableCell)row[0]).Value = key;
            dataTable.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// The member set of each cell that holds a fact, with the typed key of its row and its
        /// Z member, as a fact of the cell would carry them.
        /// </summary>
        private IEnumerable<KeyValuePair<Fact, ReportTableCell>> FactCells()
        {
            foreach (ReportTable table in ReportTables)
            {
                DataTable dataTable = Tables.Tables[table.TableCode];
                foreach (DataRow row in dataTable.Rows.Cast<DataRow>().Skip(table.IsOpenRows ? 1 : 0))
                    for (int i = 1; i < dataTable.Columns.Count - 1; i++)
                    {
                        ReportTableCell cell = (ReportTableCell)row[i];
                        SortedDictionary<string, string> members = new SortedDictionary<string, string>();
                        foreach (ExplicitMember member in cell.DomainMemberList.SelectMany(m => m.Value).Where(m => !m.IsMetric))
                            members[member.Dimension] = member.MemberCode;
                        if (table.IsOpenRows)
                            members[XmlElementsUtility.TypedPrefix + table.OpenRowDimension] = ((ReportTableCell)row[0]).Value;
                        if (table.IsOpenZ)
                            members[XmlElementsUtility.TypedPrefix + table.OpenZDimension] = ((ReportTableCell)row[ZAxisColumn]).Value;
                        yield return new KeyValuePair<Fact, ReportTableCell>(
                            new Fact { Metric = cell.Metric.MemberCode, Value = cell.Value, Members = members }, cell);
                    }
            }
        }

        private static string FactKey(Fact fact)
        {
            return fact.Metric + "|" + string.Join("|", fact.Members.Select(m => m.Key + "=" + m.Value));
        }

        /// <summary>
        /// Puts the facts into the cells that carry the same metric and members; the rows of open
        /// tables and open Z members that the facts name are added first. Facts that no cell of
        /// these tables carries are left out.
        /// </summary>
        internal void Fill(IEnumerable<Fact> facts)
        {
            foreach (ReportTable table in ReportTables)
            {
                HashSet<string> metrics = new HashSet<string>(table.Cells.Select(c => c.Metric.MemberCode));
                List<Fact> tableFacts = facts.Where(f => metrics.Contains(f.Metric)).ToList();
                if (table.IsOpenRows)
                    foreach (string key in tableFacts.Select(f => Typed(f, table.OpenRowDimension)).Where(k => k != null).Distinct())
                        AddOpenRow(table, key);
                if (table.IsOpenZ)
                    foreach (string zMember in tableFacts.Select(f => Typed(f, table.OpenZDimension)).Where(k => k != null).Distinct())
                        AddZRows(table, zMember);
            }
            Dictionary<string, ReportTableCell> cells = new Dictionary<string, ReportTableCell>();
            foreach (KeyValuePair<Fact, ReportTableCell> factCell in FactCells())
                cells[FactKey(factCell.Key)] = factCell.Value;
            foreach (Fact fact in facts)
            {
                ReportTableCell cell;
                if (cells.TryGetValue(FactKey(fact), out cell))
                    cell.Value = fact.Value;
            }
        }

        private static string Typed(Fact fact, string dimension)
        {
            string value;
            fact.Members.TryGetValue(XmlElementsUtility.TypedPrefix + dimension, out value);
            return value;
        }

        /// <summary>The report as an XBRL instance with a fact for each filled cell.</summary>
        public XDocument ToInstance()
        {
            XDocument instance = XmlElementsUtility.CreateInstance(TemplateName, DateValue, LEICode, ReportCode, PeriodDescription, ReportingType);
            List<KeyValuePair<Fact, ReportTableCell>> filled = FactCells().Where(f => !string.IsNullOrEmpty(f.Key.Value)).ToList();
            Dictionary<string, string> types = new Dictionary<string, string>();
            foreach (KeyValuePair<Fact, ReportTableCell> factCell in filled)
                types[factCell.Key.Metric] = factCell.Value.Metric.MetricDataType.TypeCode;
            XmlElementsUtility.AddFacts(instance, filled.Select(f => f.Key), types);
            return instance;
        }

        /// <summary>
        /// Adds a row to the selected open table: the dialog fills a row made from the template
        /// row, and the row is added only when the dialog returns true.
        /// </summary>
        private void AddRow()
        {
            if (selectedTable == null || !selectedTable.IsOpenRows)
                return;
            DataTable dataTable = CurrentTable;
            DataRow row = dataTable.NewRow();
            row.ItemArray = NewRow(selectedTable, "", null, null);
            if (dialogProvider.InsertRowToOpenAxis(row))
            {
                dataTable.Rows.Add(row);
                IsModified = true;
            }
        }

        /// <summary>Deletes the selected row of an open table when the user confirms it.</summary>
        private void DeleteRow()
        {
            if (selectedTable == null || !selectedTable.IsOpenRows || SelectedRow == null || SelectedRow.Row == CurrentTable.Rows[0])
                return;
            if (dialogProvider.QuestionsMessageBox())
            {
                SelectedRow.Row.Delete();
                CurrentTable.AcceptChanges();
                SelectedRow = null;
                IsModified = true;
            }
        }

        /// <summary>Adds the table's rows again under a new open Z member that the dialog names.</summary>
        private void AddZMember()
        {
            if (selectedTable == null || !selectedTable.IsOpenZ)
                return;
            string newElement = string.Empty;
            if (dialogProvider.InsertRowToOpenZAxis(selectedTable.OpenZLabel, ref newElement))
            {
                AddZRows(selectedTable, newElement);
                IsModified = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
