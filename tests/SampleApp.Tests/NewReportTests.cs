/*
 * Checks how a new report is built from a template: its documents and tree, the table's columns,
 * rows and cell metadata, the open table's template row, the failure for an unknown template, and
 * when an edit marks the report modified. Each test starts from TestDialogs.NewReport with a
 * framework and a template code, which returns the main window model with the new report active.
 */
using System;
using System.Data;
using System.Linq;
using SampleApp.ViewModels;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using Xunit;

namespace SampleApp.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, so they share the
    /// server one at a time.
    /// </summary>
    [Collection("server")]
    public class NewReportTests
    {
        /// <summary>
        /// Cells of the document's DataTable are stored as ReportTableCell objects, so a column
        /// holding anything else would throw here.
        /// </summary>
        internal static ReportTableCell Cell(DataTable table, int row, int column)
        {
            return (ReportTableCell)table.Rows[row][column];
        }

        [Fact]
        public void NewReportShowsTheTemplatesTablesBuiltFromTheServersOrdinates()
        {
            MainWindowViewModel model = new TestDialogs().NewReport("COREP", "C_01.00");

            DataGridDocumentViewModel document = Assert.Single(model.Documents);
            Assert.Same(document, model.ActiveDocument);
            TreeViewItemModel node = Assert.Single(model.TreeViewModel.Items);
            Assert.Same(document, node.DataItem);
            Assert.Equal(new[] { "C_01.00", "C_01.01" }, node.Children.Select(c => ((ReportTable)c.DataItem).TableCode));
            DataTable table = document.CurrentTable;
            // Column 0 holds the row headers, and ZAxis holds the Z member; each metric column is
            // named by its code and label.
            Assert.Equal(new[] { "Straipsniai", "010 Suma", "020 Koeficientas", "ZAxis" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "010 Nuosavos lėšos", "020 Pirmo lygio kapitalas", "030 Antro lygio kapitalas" },
                table.Rows.Cast<DataRow>().Select(r => ((ReportTableCell)r[0]).Value));
            Assert.True(Cell(table, 0, 2).IsEnabled);
            Assert.False(Cell(table, 1, 2).IsEnabled);
            // Label keeps the column label after its last semicolon, so only that part is
            // compared.
            Assert.Equal("Suma", Cell(table, 0, 1).Label.Split(';').Last());
            Assert.Equal("m", Cell(table, 0, 1).DomainMemberList["met"][0].MetricDataType.TypeCode);
            // The second row carries a BAS dimension member besides the met metric;
            // DomainMemberList keys members by dimension.
            Assert.Equal("x7", Cell(table, 1, 1).DomainMemberList["BAS"][0].MemberCode);
            Assert.False(document.IsModified);
        }

        [Fact]
        public void AnOpenTableHasATemplateRowWithATypedKeyAndComboCells()
        {
            DataTable table = new TestDialogs().NewReport("COREP", "C_06.02").ActiveDocument.CurrentTable;

            // An open table starts with only its template row, whose first cell is the typed key.
            Assert.Equal(1, table.Rows.Count);
            Assert.True(Cell(table, 0, 0).IsTyped);
            Assert.True(Cell(table, 0, 1).IsOpenCell);
            Assert.False(Cell(table, 0, 1).IsComboBoxCell);
            // Column 3 offers enumerated options and column 4 the true/false pair of a boolean;
            // only column 4 is asserted to be a combo box cell.
            Assert.Equal(new[] { "x1", "x2", "x3" }, Cell(table, 0, 3).ComboBoxItems.Select(i => i.Value));
            Assert.Equal(new[] { "true", "false" }, Cell(table, 0, 4).ComboBoxItems.Select(i => i.Value));
            Assert.True(Cell(table, 0, 4).IsComboBoxCell);
        }

        [Fact]
        public void ATemplateTheServerDoesNotKnowFailsTheChain()
        {
            TestDialogs dialogs = new TestDialogs();
            // Any exception type is accepted; only that its message names the template is checked.
            Exception error = Assert.ThrowsAny<Exception>(() => dialogs.NewReport("COREP", "C_99.00"));

            Assert.Contains("C_99.00", error.Message);
        }

        [Fact]
        public void OnlyAnEditThatChangesTheValueMarksTheReportModified()
        {
            DataGridDocumentViewModel document = new TestDialogs().NewReport("COREP", "C_01.00").ActiveDocument;
            ReportTableCell cell = Cell(document.CurrentTable, 0, 1);

            // BeginEdit stores the value and EndEdit compares against it, so an edit that ends
            // with the same value leaves IsModified false.
            cell.BeginEdit();
            cell.EndEdit();
            Assert.False(document.IsModified);

            cell.BeginEdit();
            // Changing Value between BeginEdit and EndEdit is what marks the document modified.
            cell.Value = "100";
            cell.EndEdit();
            Assert.True(document.IsModified);
        }
    }
}
