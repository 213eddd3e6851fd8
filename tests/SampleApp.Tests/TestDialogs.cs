/*
 * Answers the main window's dialogs without a user: each method returns a value preset on a public
 * member and records shown text in Errors or Messages. NewReport builds a report as the main
 * window does, so tests get a model with a fixed date, LEI and active document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SampleApp.ViewModels;
using SampleApp.ViewModels.ProcessingLayers;

namespace SampleApp.Tests
{
    /// <summary>
    /// The main window's dialogs as a test answers them; it records the messages shown.
    /// </summary>
    public class TestDialogs : IDialogProvider
    {
        public DateTime? ChangedDateTime { get; set; }
        public string CheangedTemplate { get; set; }
        public string FileToOpen;
        public string NewFilePath;
        /// <summary>
        /// Returned as the user's yes/no or OK/cancel answer by the question and insert dialogs.
        /// </summary>
        public bool Answer = true;
        /// <summary>Fills the row that the add-row dialog shows.</summary>
        public Action<DataRow> FillRow = row => { };
        public string NewZMember;
        public List<string> Errors = new List<string>();
        public List<string> Messages = new List<string>();

        /// <summary>
        /// A null path means the dialog was cancelled.
        /// </summary>
        public bool UserSelectsFileToOpen(out string filePath) { filePath = FileToOpen; return filePath != null; }
        public bool UserSelectsNewFilePath(string oldFilePath, out string newFilePath) { newFilePath = NewFilePath; return newFilePath != null; }
        public void ErrorMessage(string msg) { Errors.Add(msg); }
        public void ShowOKMessage(object sender, string readContent) { Messages.Add(readContent); }
        public bool QueryCloseModifiedDocument(DataGridDocumentViewModel document) { return Answer; }
        public bool QueryCloseApplicationWhenDocumentsModified() { return true; }
        public bool QuestionsMessageBox() { return Answer; }
        /// <summary>
        /// FillRow edits the dialog's row before Answer decides whether it is inserted.
        /// </summary>
        public bool InsertRowToOpenAxis(DataRow dataRow) { FillRow(dataRow); return Answer; }
        /// <summary>
        /// The new Z-axis member is whatever NewZMember holds; null when it is unset.
        /// </summary>
        public bool InsertRowToOpenZAxis(string label, ref string newElement) { newElement = NewZMember; return Answer; }
        public void ChangeDateDialog() { }
        public void ChangeTemplateDialog() { }

        /// <summary>
        /// A new report made as MainWindow.CreateNewReport makes it: the chain, its commands,
        /// then NewFile.
        /// </summary>
        public MainWindowViewModel NewReport(string code, string templateName, string period = "2026 Q1", string reportingType = "Individuali")
        {
            // OpenSaveTests checks this date and LEI on reopened files.
            MainWindowViewModel model = new MainWindowViewModel(this)
            {
                ReportCode = code, TemplateName = templateName, PeriodDescription = period,
                DateValue = "2026-03-01", InstanceLEICode = "529900T8BM49AURSDO55", ReportingType = reportingType
            };
            // The schema context, wrapping the required-elements context, leaves commands in
            // model.Commands. They run before NewFile makes the document.
            new SchemaProcessingContext(model, null, new RequiredElementsProcessingContext(model, null)).ProcessDocument();
            foreach (SampleApp.ViewModels.Commands.ICommand command in model.Commands)
                command.Execute();
            model.NewFile();
            return model;
        }
    }
}
