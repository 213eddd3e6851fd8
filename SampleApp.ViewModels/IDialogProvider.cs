/*
 * The window services the view models call for file paths, messages, confirmations and row or Z
 * member input, so the view models need no window types.
 */
using System;
using System.Data;

namespace SampleApp.ViewModels
{
    /// <summary>
    /// The dialogs and messages of the main window that the view models call.
    /// </summary>
    public interface IDialogProvider
    {
        DateTime? ChangedDateTime { get; set; }
        string CheangedTemplate { get; set; }

        bool UserSelectsFileToOpen(out string filePath);
        bool UserSelectsNewFilePath(string oldFilePath, out string newFilePath);
        void ErrorMessage(string msg);
        void ShowOKMessage(object sender, string readContent);
        bool QueryCloseModifiedDocument(DataGridDocumentViewModel document);
        bool QueryCloseApplicationWhenDocumentsModified();
        bool QuestionsMessageBox();
        /// <summary>
        /// Returns true when the user fills the given row and confirms it; only then is the row
        /// added.
        /// </summary>
        bool InsertRowToOpenAxis(DataRow dataRow);
        bool InsertRowToOpenZAxis(string label, ref string newElement);
        void ChangeDateDialog();
        void ChangeTemplateDialog();
    }
}
