/*
 * Round-trip tests for report files. Reports are built with TestDialogs.NewReport, their cells are
 * filled with Edit, and they are written with SaveAs. Open reads them back by the main window's
 * load path: a chain of processing contexts reads the file, the commands left in model.Commands
 * run in order, and NewFile makes the active document. Content turns each document's tables into
 * text, so the two sides compare with one string equality. TestDialogs answers every dialog, so a
 * null NewFilePath acts as a cancelled save.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SampleApp.ViewModels;
using SampleApp.ViewModels.Commands.Lib;
using SampleApp.ViewModels.ProcessingLayers;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using Xunit;

namespace SampleApp.Tests
{
    /// <summary>
    /// Tests in the "server" collection share one ServerFixture, which hosts the report service on
    /// the App.config client address. xUnit runs them one at a time.
    /// </summary>
    [Collection("server")]
    public class OpenSaveTests
    {
        /// <summary>Opens a file as MainWindow.CreateOpenReportCommand does, on a new model or the given one.</summary>
        internal static DataGridDocumentViewModel Open(TestDialogs dialogs, string file, bool changeFlag = false, bool changedTemplateFlag = false, MainWindowViewModel model = null)
        {
            // Reusing a model lets a test open a file on a model that last held a different
            // report.
            model = model ?? new MainWindowViewModel(dialogs);
            model.FileName = file;
            // The contexts are nested: loading the XML, then elements, then schema, then template
            // change. The two flags reach only the innermost context.
            new LoadXmlFileContext(model, new ElementProcessingContext(model, new SchemaProcessingContext(model, null,
                new ChangeTemplateProcessingContext(model, null, changeFlag, changedTemplateFlag)), file), file).ProcessDocument();
            foreach (SampleApp.ViewModels.Commands.ICommand command in model.Commands)
                command.Execute();
            // Cleared so that a later Open on the same model does not run these commands again;
            // the round-trip test reuses one model for four opens.
            model.Commands.Clear();
            model.NewFile();
            return model.ActiveDocument;
        }

        internal static void Edit(DataRow row, int column, string value)
        {
            // Every item of a report row is a ReportTableCell, and Content relies on the same
            // thing. The value is set between BeginEdit and EndEdit.
            ReportTableCell cell = (ReportTableCell)row[column];
            cell.BeginEdit();
            cell.Value = value;
            cell.EndEdit();
        }

        internal static string Content(DataGridDocumentViewModel document)
        {
            // One line per row across all tables, as "TableName: v1|v2|...". For example, a
            // C_02.00 row with label "010 Bendras kapitalo pakankamumas", value 0.1800 and an
            // empty third cell gives "C_02.00: 010 Bendras kapitalo pakankamumas|0.1800|".
            return string.Join("\n", document.Tables.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()
                .Select(r => t.TableName + ": " + string.Join("|", r.ItemArray.Cast<ReportTableCell>().Select(c => c.Value)))));
        }

        private static string TestFile()
        {
            // A new GUID name per call, so no test overwrites another test's file.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Guid.NewGuid() + ".xml");
        }

        private static string SaveAs(MainWindowViewModel model)
        {
            string file = TestFile();
            ((TestDialogs)model.DialogProvider).NewFilePath = file;
            // SaveFileAs takes its path from the dialog, which now returns the fresh file set just
            // above.
            model.SaveFileAs();
            Assert.False(model.ActiveDocument.IsModified);
            return file;
        }

        [Fact]
        public void ASavedReportOpensWithTheSameValuesInTheSameRows()
        {
            TestDialogs dialogs = new TestDialogs();
            // The period and reporting type differ from NewReport's defaults. A reopen that kept
            // the previous model's details would then fail the check of all three details below.
            MainWindowViewModel closed = dialogs.NewReport("COREP", "C_01.00", "2026 Q2", "Konsoliduota");
            Edit(closed.ActiveDocument.CurrentTable.Rows[0], 1, "1500");
            Edit(closed.ActiveDocument.CurrentTable.Rows[0], 2, "12.5000");
            // Edits a second table, so the file must carry more than the current table.
            Edit(closed.ActiveDocument.Tables.Tables["C_01.01"].Rows[0], 1, "0.1800");
            MainWindowViewModel open = dialogs.NewReport("COREP", "C_06.02");
            foreach (string key in new[] { "E1", "E2" })
            {
                // AddRowCommand reaches TestDialogs.InsertRowToOpenAxis, which runs FillRow on the
                // new row. Each key gets its own row, and column 2 is left empty.
                dialogs.FillRow = row => { Edit(row, 0, key); Edit(row, 1, "Subjektas " + key); Edit(row, 3, "x2"); Edit(row, 4, "true"); };
                open.ActiveDocument.AddRowCommand.Execute(null);
            }
            MainWindowViewModel openZ = dialogs.NewReport("FINREP", "F_20.04");
            dialogs.NewZMember = "LT";
            openZ.ActiveDocument.AddZMemberCommand.Execute(null);
            // A negative value in the second row of the Z-axis report.
            Edit(openZ.ActiveDocument.CurrentTable.Rows[1], 1, "-20");

            string instance = closed.ActiveDocument.ToInstance().ToString();
            // The saved instance must hold these exact facts, with context c1, the unit and the
            // decimals attribute.
            Assert.Contains("<met:mi53 contextRef=\"c1\" unitRef=\"EUR\" decimals=\"0\">1500</met:mi53>", instance);
            Assert.Contains("<met:pi12 contextRef=\"c1\" unitRef=\"pure\" decimals=\"4\">12.5000</met:pi12>", instance);
            // Each file opens on a model whose last report was another one, as in the program.
            MainWindowViewModel other = dialogs.NewReport("FINREP", "F_20.04");
            foreach (MainWindowViewModel model in new[] { closed, open, openZ })
            {
                // The same `other` model takes every open, one after another.
                DataGridDocumentViewModel reopened = Open(dialogs, SaveAs(model), model: other);
                Assert.Equal(Content(model.ActiveDocument), Content(reopened));
                Assert.Equal(model.ActiveDocument.TemplateName, reopened.TemplateName);
                // The date and LEI here are the ones NewReport sets on every model.
                Assert.Equal("2026-03-01", reopened.DateValue);
                Assert.Equal("529900T8BM49AURSDO55", reopened.LEICode);
                Assert.Equal(new[] { model.ReportCode, model.PeriodDescription, model.ReportingType },
                    new[] { reopened.ReportCode, reopened.PeriodDescription, reopened.ReportingType });
            }

            // A file made by another program, without the report's details, opens with them empty.
            XDocument foreign = closed.ActiveDocument.ToInstance();
            // Removes the root's attributes in the XmlElementsUtility.Rep namespace. The cell
            // values stay.
            foreign.Root.Attributes().Where(a => a.Name.Namespace == XmlElementsUtility.Rep).Remove();
            string foreignFile = TestFile();
            foreign.Save(foreignFile);
            DataGridDocumentViewModel foreignReport = Open(dialogs, foreignFile, model: other);
            Assert.Equal(Content(closed.ActiveDocument), Content(foreignReport));
            // new string[3] is three nulls, so all three details must come back null.
            Assert.Equal(new string[3], new[] { foreignReport.ReportCode, foreignReport.PeriodDescription, foreignReport.ReportingType });
        }

        [Fact]
        public void ChangeDateAndChangeTemplateTakeTheDialogsChoicesWhenTheirFlagsAreSet()
        {
            // ChangeDateDialog and ChangeTemplateDialog do nothing in TestDialogs, so the choices
            // are set here in advance.
            TestDialogs dialogs = new TestDialogs { ChangedDateTime = new DateTime(2026, 6, 1), CheangedTemplate = "C_02.00" };
            MainWindowViewModel model = dialogs.NewReport("COREP", "C_01.00");
            Edit(model.ActiveDocument.CurrentTable.Rows[0], 1, "1500");
            Edit(model.ActiveDocument.Tables.Tables["C_01.01"].Rows[0], 1, "0.1800");
            string file = SaveAs(model);

            // Only the date flag is set, so the date changes and the cell content stays the same.
            DataGridDocumentViewModel newDate = Open(dialogs, file, true, false);
            Assert.Equal("2026-06-01", newDate.DateValue);
            Assert.Equal(Content(model.ActiveDocument), Content(newDate));

            DataGridDocumentViewModel newTemplate = Open(dialogs, file, false, true);
            Assert.Equal("C_02.00", newTemplate.TemplateName);
            Assert.Equal("2026-03-01", newTemplate.DateValue);
            // After the template change, the 0.1800 entered in C_01.01 appears in C_02.00's first
            // row, and the 1500 does not.
            Assert.Equal("C_02.00: 010 Bendras kapitalo pakankamumas|0.1800|\nC_02.00: 020 Rizikos pozicijų suma||", Content(newTemplate));
        }

        [Fact]
        public void AFileThatIsNotAnInstanceOpensNoReport()
        {
            TestDialogs dialogs = new TestDialogs { FileToOpen = TestFile() };
            // Well-formed XML, but not an instance.
            File.WriteAllText(dialogs.FileToOpen, "<report/>");
            MainWindowViewModel model = new MainWindowViewModel(dialogs);

            model.OpenFile();

            // A file that fails to load yields no document, exactly one error and no leftover
            // commands.
            Assert.Empty(model.Documents);
            Assert.Single(dialogs.Errors);
            Assert.Empty(model.Commands);
        }

        [Fact]
        public void ACancelledSaveDialogWritesNothingAndKeepsTheReportModified()
        {
            // NewFilePath is never set, so the save dialog returns false, as if cancelled.
            MainWindowViewModel model = new TestDialogs().NewReport("COREP", "C_01.00");
            Edit(model.ActiveDocument.CurrentTable.Rows[0], 1, "1500");

            model.SaveFile();

            Assert.True(model.ActiveDocument.IsModified);
            Assert.Null(model.ActiveDocument.FilePath);
        }

        [Fact]
        public void SaveAllWritesEachReportToItsOwnFile()
        {
            TestDialogs dialogs = new TestDialogs();
            MainWindowViewModel model = dialogs.NewReport("COREP", "C_01.00");
            string file = SaveAs(model);
            // The edit after the first save marks the report modified again.
            Edit(model.ActiveDocument.CurrentTable.Rows[0], 1, "7");

            model.SaveAllFiles();

            Assert.False(model.ActiveDocument.IsModified);
            // Reopening the first file shows the edit, so SaveAllFiles wrote to that same path.
            Assert.Equal(Content(model.ActiveDocument), Content(Open(dialogs, file)));
        }
    }
}
