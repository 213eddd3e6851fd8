/*
 * Covers the commands that grow and shrink a report and what happens on closing one: adding and
 * deleting open rows, adding Z members, closing a modified report, picking a report in the tree,
 * and hiding panes. TestDialogs answers in place of the user: Answer is the reply to each yes/no
 * question, and FillRow or NewZMember supply what a dialog would enter, so a test switches them
 * between commands.
 */
using System.Data;
using System.Linq;
using SampleApp.ViewModels;
using Xunit;

namespace SampleApp.Tests
{
    [Collection("server")]
    public class OpenAxisAndCloseTests
    {
        [Fact]
        public void ANewRowLandsOnlyWhenTheDialogSaysYesAndIsWrittenWhenSaved()
        {
            // With Answer false the filled row is dropped, so only the template row remains after
            // the first AddRowCommand.
            TestDialogs dialogs = new TestDialogs { Answer = false, FillRow = row => OpenSaveTests.Edit(row, 0, "E9") };
            DataGridDocumentViewModel document = dialogs.NewReport("COREP", "C_06.02").ActiveDocument;

            document.AddRowCommand.Execute(null);
            Assert.Equal(1, document.CurrentTable.Rows.Count);

            dialogs.Answer = true;
            // The second row gets key E9 in column 0 and 250 in column 2; the key then shows up as
            // a dom:key element in the written instance.
            dialogs.FillRow = row => { OpenSaveTests.Edit(row, 0, "E9"); OpenSaveTests.Edit(row, 2, "250"); };
            document.AddRowCommand.Execute(null);
            Assert.Equal(2, document.CurrentTable.Rows.Count);
            Assert.True(document.IsModified);
            Assert.Contains("<dom:key>E9</dom:key>", document.ToInstance().ToString());
        }

        [Fact]
        public void ARowIsDeletedOnlyOnYesAndTheTemplateRowNever()
        {
            TestDialogs dialogs = new TestDialogs { FillRow = row => OpenSaveTests.Edit(row, 0, "E1") };
            DataGridDocumentViewModel document = dialogs.NewReport("COREP", "C_06.02").ActiveDocument;
            document.AddRowCommand.Execute(null);
            DataTable table = document.CurrentTable;

            // Deleting the template row at DefaultView[0] does nothing; with Answer false the
            // added row at index 1 also stays, leaving two rows.
            document.SelectedRow = table.DefaultView[0];
            document.DeleteRowCommand.Execute(null);
            dialogs.Answer = false;
            document.SelectedRow = table.DefaultView[1];
            document.DeleteRowCommand.Execute(null);
            Assert.Equal(2, table.Rows.Count);

            dialogs.Answer = true;
            // SelectedRow still points at the added row, which goes on yes, leaving only the
            // template row.
            document.DeleteRowCommand.Execute(null);
            Assert.Equal(1, table.Rows.Count);
            Assert.True(NewReportTests.Cell(table, 0, 1).IsOpenCell);
        }

        [Fact]
        public void ANewZMemberRepeatsTheTablesRowsOnlyOnYes()
        {
            TestDialogs dialogs = new TestDialogs { NewZMember = "LT", Answer = false };
            DataGridDocumentViewModel document = dialogs.NewReport("FINREP", "F_20.04").ActiveDocument;

            // F_20.04 starts with no rows, and a refused Z member adds none.
            document.AddZMemberCommand.Execute(null);
            Assert.Equal(0, document.CurrentTable.Rows.Count);

            dialogs.Answer = true;
            // Each accepted Z member repeats the table's two rows, so LT and then LV give four
            // rows with their member in the ZAxis cell.
            document.AddZMemberCommand.Execute(null);
            dialogs.NewZMember = "LV";
            document.AddZMemberCommand.Execute(null);
            Assert.Equal(new[] { "LT", "LT", "LV", "LV" }, document.CurrentTable.Rows.Cast<DataRow>().Select(r => ((SampleApp.ViewModels.XBRLWcfReportService.ReportService.ReportTableCell)r["ZAxis"]).Value));
            // Shading carries over to the repeated rows: the last row's column 2 cell is disabled.
            Assert.False(NewReportTests.Cell(document.CurrentTable, 3, 2).IsEnabled);
        }

        [Fact]
        public void AModifiedReportStaysOpenWhenTheUserSaysNo()
        {
            TestDialogs dialogs = new TestDialogs();
            MainWindowViewModel model = dialogs.NewReport("COREP", "C_01.00");
            OpenSaveTests.Edit(model.ActiveDocument.CurrentTable.Rows[0], 1, "1");
            dialogs.Answer = false;

            // With the document modified and Answer false, closing the active file, closing all
            // files, or closing the selection in the first pane each leaves it open.
            model.CloseFile();
            model.CloseAllFiles();
            ((OpenDocumentsPaneViewModel)model.Panes[0]).CloseSelected();
            Assert.Single(model.Documents);
            // QueryCanCloseFile gives false for a modified document that the user declines to
            // close.
            Assert.False(model.QueryCanCloseFile(model.ActiveDocument));

            dialogs.Answer = true;
            ((OpenDocumentsPaneViewModel)model.Panes[0]).CloseSelected();
            Assert.Empty(model.Documents);
            Assert.Empty(model.TreeViewModel.Items);
            Assert.Null(model.ActiveDocument);
        }

        [Fact]
        public void TheTreeMakesAReportActiveAndHiddenPanesComeBack()
        {
            TestDialogs dialogs = new TestDialogs();
            MainWindowViewModel model = dialogs.NewReport("COREP", "C_01.00");
            DataGridDocumentViewModel first = model.ActiveDocument;
            // NewDocument is set before NewFile, which then makes a different document active.
            model.NewDocument = new TestDialogs().NewReport("COREP", "C_02.00").ActiveDocument;
            model.NewFile();
            Assert.NotSame(first, model.ActiveDocument);

            // Setting ActiveDocument on the first node's tree model makes that report the main
            // window's active document again.
            model.TreeViewModel.Items[0].CurrentTreeViewModel.ActiveDocument = (DataGridDocumentViewModel)model.TreeViewModel.Items[0].DataItem;
            Assert.Same(first, model.ActiveDocument);

            // Panes is copied first because HideAllPanes empties it; ShowAllPanes must restore the
            // same panes in the same order.
            object[] panes = model.Panes.ToArray();
            model.HideAllPanes();
            Assert.Empty(model.Panes);
            model.ShowAllPanes();
            Assert.Equal(panes, model.Panes);
        }
    }
}
