/*
 * Holds the main window's state and runs its menu jobs. Opening a file builds a chain of
 * processing contexts and runs it, and steps such as CreateDocumentCommand read the report details
 * and Facts kept here. OpenFile runs the queued Commands in order and clears them, and NewFile
 * then moves NewDocument into Documents and makes it active. Saving, validating and sending all go
 * through a document's ToInstance, and the last two call the report service.
 * Documents_CollectionChanged keeps the tree and ActiveDocument in step with each addition and
 * removal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SampleApp.ViewModels.Commands;
using SampleApp.ViewModels.Commands.Lib;
using SampleApp.ViewModels.ProcessingLayers;
using SampleApp.ViewModels.XBRLWcfReportService;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using XBRLReportApp.Application;

namespace SampleApp.ViewModels
{
    /// <summary>
    /// Both delegates hand subscribers an XmlReader, and SendingReportErrorHandler serves two of
    /// the events below.
    /// </summary>
    public delegate void SendingReportsListEventHandler(object source, XmlReader xmlReader);
    public delegate void SendingReportErrorHandler(object source, XmlReader xmlReader);

    /// <summary>
    /// The main window's view model: the open reports, the panes, the details of the report the
    /// processing chain builds, and the jobs of the menu.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        public enum ReportTypes { FINREP, COREP, AE }

        private readonly OpenDocumentsPaneViewModel openDocumentsPane;
        private readonly DocumentOverviewPaneViewModel documentOverviewPane;
        private DataGridDocumentViewModel activeDocument;
        private object activePane;
        /// <summary>
        /// Starts true, so the send button shows until something sets this to false.
        /// </summary>
        private bool isVisibleSendButton = true;

        public MainWindowViewModel(IDialogProvider dialogProvider)
        {
            DialogProvider = dialogProvider;
            Commands = new List<Commands.ICommand>();
            Documents = new ObservableCollection<DataGridDocumentViewModel>();
            // Subscribed before any document is added, so every document reaches the tree and the
            // active-document check.
            Documents.CollectionChanged += Documents_CollectionChanged;
            TreeViewModel = new TreeViewModel(this);
            openDocumentsPane = new OpenDocumentsPaneViewModel(this);
            documentOverviewPane = new DocumentOverviewPaneViewModel(this);
            Panes = new ObservableCollection<object>();
            // Needs Panes and both pane fields set first; it adds the two panes in a fixed order.
            ShowAllPanes();
            NewReportViewModel = new ReportStateViewModel();
            ReportStateViewModel = new ReportStateViewModel();
            // The lambdas read DialogProvider each time they run.
            ChangeDateCommand = new RelayCommand(() => DialogProvider.ChangeDateDialog());
            ChangeTemplateCommand = new RelayCommand(() => DialogProvider.ChangeTemplateDialog());
        }

        public IDialogProvider DialogProvider { get; private set; }

        public ObservableCollection<object> Panes { get; private set; }
        public ObservableCollection<DataGridDocumentViewModel> Documents { get; private set; }
        public TreeViewModel TreeViewModel { get; private set; }

        public DataGridDocumentViewModel ActiveDocument
        {
            get { return activeDocument; }
            set { activeDocument = value; OnPropertyChanged("ActiveDocument"); }
        }

        public object ActivePane
        {
            get { return activePane; }
            set { activePane = value; OnPropertyChanged("ActivePane"); }
        }

        public bool IsVisibleSendButton
        {
            get { return isVisibleSendButton; }
            set { isVisibleSendButton = value; OnPropertyChanged("IsVisibleSendButton"); }
        }

        // The details of the report the processing chain opens or creates.
        public string ReportCode { get; set; }
        public string TemplateName { get; set; }
        public string PeriodDescription { get; set; }
        public string DateValue { get; set; }
        public string InstanceLEICode { get; set; }
        public string ReportingType { get; set; }
        /// <summary>
        /// OpenFile sets this to COREP before the chain runs.
        /// </summary>
        public ReportTypes ReportType { get; set; }
        public string FileName { get; set; }
        public XDocument Instance { get; set; }
        /// <summary>
        /// CreateDocumentCommand reads these to fill the new document.
        /// </summary>
        public List<Fact> Facts { get; set; }
        /// <summary>The report the queued commands built, which NewFile shows.</summary>
        public DataGridDocumentViewModel NewDocument { get; set; }
        /// <summary>
        /// Holds the steps the processing chain queues; OpenFile runs them in order and clears the
        /// list on success or failure.
        /// </summary>
        public List<Commands.ICommand> Commands { get; private set; }

        public List<ReportTableCell> EditedTableRow { get; set; }
        public SenderViewModel SenderViewModel { get; set; }
        public IReportViewModels NewReportViewModel { get; private set; }
        public IReportViewModels ReportStateViewModel { get; private set; }

        public System.Windows.Input.ICommand ChangeDateCommand { get; private set; }
        public System.Windows.Input.ICommand ChangeTemplateCommand { get; private set; }

        /// <summary>
        /// These three start with an empty handler, so they can be raised without a null check,
        /// unlike the three below.
        /// </summary>
        public event EventHandler TaskStarting = delegate { };
        public event ProgressChangedEventHandler ProgressChanged = delegate { };
        public event RunWorkerCompletedEventHandler TaskCompleted = delegate { };
        public event SendingReportsListEventHandler SendingReportsListEvent;
        public event SendingReportErrorHandler SendingReportErrorEvent;
        public event SendingReportErrorHandler ReceiveReportEvent;

        internal void ReportProgress(int percent)
        {
            ProgressChanged(this, new ProgressChangedEventArgs(percent, null));
        }

        internal void OnTaskCompleted(Exception error)
        {
            // Passes no result and not cancelled; a null error marks success.
            TaskCompleted(this, new RunWorkerCompletedEventArgs(null, error, false));
        }

        /// <summary>
        /// These events have no default handler, so each raiser checks for subscribers first.
        /// </summary>
        internal void OnSendingReportsList(XmlReader xmlReader)
        {
            if (SendingReportsListEvent != null)
                SendingReportsListEvent(this, xmlReader);
        }

        internal void OnSendingReportError(XmlReader xmlReader)
        {
            if (SendingReportErrorEvent != null)
                SendingReportErrorEvent(this, xmlReader);
        }

        internal void OnReceiveReport(XmlReader xmlReader)
        {
            if (ReceiveReportEvent != null)
                ReceiveReportEvent(this, xmlReader);
        }

        /// <summary>
        /// Shows the report the processing chain built: adds it to the documents and the tree
        /// and makes it active.
        /// </summary>
        public void NewFile()
        {
            // NewDocument is cleared before use, so a later NewFile cannot show the same report
            // twice.
            DataGridDocumentViewModel document = NewDocument;
            NewDocument = null;
            if (document != null)
            {
                // Sets the path OpenFile stored, so Title shows the file name and a plain Save
                // writes back to it.
                document.FilePath = FileName;
                Documents.Add(document);
                ActiveDocument = document;
            }
            // Raised even when there was no document, so listeners always hear that the task
            // ended.
            OnTaskCompleted(null);
        }

        /// <summary>Asks for a report file and opens it through the processing chain.</summary>
        public void OpenFile()
        {
            string filePath;
            if (!DialogProvider.UserSelectsFileToOpen(out filePath))
                return;
            try
            {
                // Stored before the chain runs, so NewFile can give the document this path.
                FileName = filePath;
                ReportType = ReportTypes.COREP;
                // The contexts nest inner to outer, and ProcessDocument runs on the outermost; the
                // file path goes to both the load context and the element context.
                new LoadXmlFileContext(this, new ElementProcessingContext(this, new SchemaProcessingContext(this, null,
                    new ChangeTemplateProcessingContext(this, null, false, false)), filePath), filePath).ProcessDocument();
                // Steps run in queue order; CreateDocumentCommand among them sets NewDocument,
                // which NewFile below then shows.
                foreach (Commands.ICommand command in Commands)
                    command.Execute();
                Commands.Clear();
                NewFile();
            }
            catch (Exception ex)
            {
                // Clearing on failure keeps steps queued by a failed open from running with the
                // next file.
                Commands.Clear();
                DialogProvider.ErrorMessage("Negali atidaryti failo " + filePath + "\nKlaida:\n" + ex.Message);
            }
        }

        public void SaveFile()
        {
            if (ActiveDocument != null)
                SaveFile(ActiveDocument, false);
        }

        public void SaveFileAs()
        {
            if (ActiveDocument != null)
                SaveFile(ActiveDocument, true);
        }

        public void SaveAllFiles()
        {
            // Each report saves in turn; one that the user cancels or that fails to write stays
            // modified, and the loop goes on.
            foreach (DataGridDocumentViewModel document in Documents)
                SaveFile(document, false);
        }

        /// <summary>
        /// Writes the report to its file; a report without one, or saved under a new name, asks
        /// for the path first. Returns false when the user cancels or writing fails.
        /// </summary>
        private bool SaveFile(DataGridDocumentViewModel document, bool saveAs)
        {
            string filePath = document.FilePath;
            // Example: a new report has no FilePath, so even a plain Save asks for a path.
            if (saveAs || string.IsNullOrEmpty(filePath))
            {
                // The current path is passed to the dialog; cancelling returns false and leaves
                // the document unchanged.
                if (!DialogProvider.UserSelectsNewFilePath(document.FilePath, out filePath))
                    return false;
            }
            try
            {
                // Path and modified flag change only after the write succeeds, so a failed save
                // keeps the old path and the asterisk in Title.
                document.ToInstance().Save(filePath);
                document.FilePath = filePath;
                document.IsModified = false;
                return true;
            }
            catch (Exception ex)
            {
                DialogProvider.ErrorMessage("Nepavyko išsaugoti failo " + filePath + "\nKlaida:\n" + ex.Message);
                return false;
            }
        }

        /// <summary>Sends the active report to the service for validation and shows its errors.</summary>
        public void ValidateReport()
        {
            if (ActiveDocument == null)
                return;
            try
            {
                string reply;
                // The using block disposes the client once the reply has arrived.
                using (ReportServiceClient client = new ReportServiceClient())
                    reply = client.ValidateReport(ActiveDocument.ToInstance().ToString());
                // Each reportError child of the reply's root adds its message attribute; an empty
                // list means no errors.
                List<string> errors = XElement.Parse(reply).Elements("reportError").Select(e => (string)e.Attribute("message")).ToList();
                if (errors.Count == 0)
                    DialogProvider.ShowOKMessage(this, "Ataskaitoje klaidų nerasta.");
                else
                    DialogProvider.ErrorMessage(string.Join("\n", errors.Select((e, i) => (i + 1) + ". " + e)));
            }
            catch (Exception ex)
            {
                // Logged to the error file before the message is shown.
                ExceptionLogging.LogFileWrite(ex.Message);
                DialogProvider.ErrorMessage("Operacijos vykdymo klaida." + ex.Message);
            }
        }

        /// <summary>
        /// Signs the active report and sends it with the sender's details, the period and the
        /// reporting type; shows the service's reply.
        /// </summary>
        public void SendReport()
        {
            if (ActiveDocument == null)
                return;
            try
            {
                // The model's LEI code replaces the document's before the instance is built, so
                // the signed report carries it.
                ActiveDocument.LEICode = InstanceLEICode;
                // Sign loads the certificate anew on each send; a certificate that fails to load
                // throws and lands in the catch below.
                string signed = SignDocumentClass.Sign(ActiveDocument.ToInstance().ToString());
                string reply;
                using (ReportServiceClient client = new ReportServiceClient())
                    reply = client.SendReport(signed, SenderViewModel.ToSender(), ActiveDocument.PeriodDescription, ActiveDocument.ReportingType);
                DialogProvider.ShowOKMessage(this, reply);
            }
            catch (Exception ex)
            {
                ExceptionLogging.LogFileWrite(ex.Message);
                DialogProvider.ErrorMessage("Operacijos vykdymo klaida." + ex.Message);
            }
        }

        public void CloseFile()
        {
            if (ActiveDocument != null && QueryCanCloseFile(ActiveDocument))
                Documents.Remove(ActiveDocument);
        }

        public void CloseAllFiles()
        {
            // ToList takes a snapshot, since removing from the collection while enumerating it
            // would throw.
            foreach (DataGridDocumentViewModel document in Documents.ToList())
                if (QueryCanCloseFile(document))
                    Documents.Remove(document);
        }

        /// <summary>A modified report closes only when the user agrees.</summary>
        public bool QueryCanCloseFile(DataGridDocumentViewModel document)
        {
            // An unmodified report closes without any dialog.
            return !document.IsModified || DialogProvider.QueryCloseModifiedDocument(document);
        }

        public bool OnApplicationClosing()
        {
            // The dialog shows only when at least one report is modified, and its answer decides
            // the close.
            return !Documents.Any(d => d.IsModified) || DialogProvider.QueryCloseApplicationWhenDocumentsModified();
        }

        public void ShowAllPanes()
        {
            // The Contains checks keep a pane from being added twice when this runs while panes
            // are already shown.
            if (!Panes.Contains(openDocumentsPane))
                Panes.Add(openDocumentsPane);
            if (!Panes.Contains(documentOverviewPane))
                Panes.Add(documentOverviewPane);
        }

        public void HideAllPanes()
        {
            // ShowAllPanes restores both panes afterwards.
            Panes.Clear();
        }

        /// <summary>Keeps the tree and the active report in step with the open reports.</summary>
        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Additions arrive in NewItems and removals in OldItems; a replace fills both.
            if (e.NewItems != null)
                foreach (DataGridDocumentViewModel document in e.NewItems)
                    TreeViewModel.AddDocument(document);
            if (e.OldItems != null)
                foreach (DataGridDocumentViewModel document in e.OldItems)
                    TreeViewModel.RemoveDocument(document);
            // Example: closing the active B of A, B, C makes C active; when the last report
            // closes, ActiveDocument becomes null.
            if (!Documents.Contains(ActiveDocument))
                ActiveDocument = Documents.LastOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed on another thread cannot leave a null
            // between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
