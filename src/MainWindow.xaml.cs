/*
 * Hosts the report editor: it sets the thread culture and the process-wide network settings,
 * builds MainWindowViewModel with itself as the dialog provider, and answers that model's requests
 * with message boxes, file pickers and modal dialogs. New and opened reports are built on
 * BackgroundWorker threads by chaining processing contexts, running the commands the chain queues
 * on the model, and then asking the UI thread for ViewModel.NewFile. When a worker finishes,
 * BGThreadWorkDone binds the AvalonDock host to the model's panes and documents and restores the
 * saved layout. The TaskStarted, ProgressChanged and TaskCompleted handlers marshal progress to
 * the UI thread, and grid and text box handlers check report cell input as the user types and when
 * a box loses focus.
 */
using AvalonDockMVVM;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using SampleApp.ViewModels;
using SampleApp.Helper;
using XBRLReportApp.Application;
using System.Globalization;
using System.Threading;
using System.Net;
using SampleApp.ViewModels.ProcessingLayers;
using System.Xml.Linq;
using SampleApp.ViewModels.Commands;
using XBRLWcfReportService = SampleApp.ViewModels.XBRLWcfReportService;

namespace SampleApp
{
    // <summary>
    // Interaction logic for MainWindow.xaml
    // </summary>
    public partial class MainWindow : System.Windows.Window, IDialogProvider
    {
        /// <summary>
        /// Set by ChangeDateDialog from the picked date just before a file is reopened; it stays
        /// null until a date has been chosen once.
        /// </summary>
        public DateTime? ChangedDateTime { get; set; }
        /// <summary>
        /// Set by ChangeTemplateDialog from the picked template; null until a template has been
        /// chosen once.
        /// </summary>
        public string CheangedTemplate { get; set; }
        /// <summary>
        /// The processing chain most recently built by a worker thread; each new or opened report
        /// replaces it.
        /// </summary>
        private IXBRLDocumentProcessingLayer processingLayer;
        /// <summary>
        /// Subscribed to ShowError in the constructor, so raising it shows the message and writes
        /// it to the log file.
        /// </summary>
        public event NotifyErrorHandler ErrorNotify;     

        /// <summary>
        /// Handles exceptions that no code caught on any thread of the app domain and writes only
        /// their message to the console; handling this event cannot stop the process from ending.
        /// </summary>
        private static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Console.WriteLine("Error caught : " + e.Message);
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public MainWindow()
        {
           // Copies the current culture and changes only its short date pattern. The copy is
           // assigned to the constructing thread alone, so worker threads started later do not get
           // this pattern.
           CultureInfo culture = CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name);
           culture.DateTimeFormat.ShortDatePattern = "yyyy.MM.dd";
           Thread.CurrentThread.CurrentCulture = culture;

           InitializeComponent();

           AppDomain currentDomain = AppDomain.CurrentDomain;
           currentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);
                      
           // Both settings are process-wide: every ServicePointManager connection is limited to
           // TLS 1.2.
           ServicePointManager.SecurityProtocol =  SecurityProtocolType.Tls12;
           // A server certificate is accepted only when the SSL policy check reports no errors.
           ServicePointManager.ServerCertificateValidationCallback += (c, d, e, m) => {
               return m == System.Net.Security.SslPolicyErrors.None;
           };

           // The view model gets this window as its IDialogProvider, which is how it reaches the
           // message boxes and pickers below.
           currentWindowModel =  new MainWindowViewModel(this);
           ErrorNotify += new NotifyErrorHandler(ShowError);
           // This window's own TaskStarting event is raised by OnTaskStarting from the open-report
           // worker, so that worker shows the progress popup through the same handler as the view
           // models.
           TaskStarting += TaskStarted;

           // The tree model and the main model both route their progress events to the same three
           // handlers, so whichever starts or finishes a task drives the one shared popup and
           // progress bar.
           currentWindowModel.TreeViewModel.TaskStarting += TaskStarted;
           currentWindowModel.TreeViewModel.ProgressChanged += ProgressChanged;
           currentWindowModel.TreeViewModel.TaskCompleted += TaskCompleted;

           currentWindowModel.TaskStarting += TaskStarted;
           currentWindowModel.ProgressChanged += ProgressChanged;
           currentWindowModel.TaskCompleted += TaskCompleted;
           
           // Set last because the ViewModel property reads DataContext; any use of ViewModel
           // before this line would fail.
           DataContext = currentWindowModel;           
        }

        public void CopyMessage(string text)
        {
            Clipboard.SetText(text);
        }

        /// <summary>
        /// Shows a fixed message prefix, a dot and then the given text, and logs only the text.
        /// </summary>
        public void ShowError(object sender, string readContent)
        {
            string msg = "Operacijos vykdymo klaida";
            MessageBox.Show(msg + "." + readContent);
            ExceptionLogging.LogFileWrite(readContent);            
        }
        
        /// <summary>
        /// Sets the send button's visibility flag on the view model.
        /// </summary>
        public void SetSendButtonEnableState(bool flag)
        {
            currentWindowModel.IsVisibleSendButton = flag;
        }

        /// <summary>
        /// Returns true only for Yes; No, Cancel and closing the box all give false.
        /// </summary>
        public bool QuestionsMessageBox()
        {
            var dialogResult = MessageBox.Show("Ar jus tikrai norite ištrinti įrašą?", "Patvirtinimas", MessageBoxButton.YesNoCancel);
            if (dialogResult == MessageBoxResult.Yes)
                return true;
            else
                return false;
        }

        public void SaveReceivedReport()
        {
        }

        /// <summary>
        /// Prints to a message box.
        /// </summary>
        public void ShowOKMessage(object sender, string readContent)
        {
            MessageBox.Show(readContent);
        }

        /// <summary>
        /// Prompts the user for a file to open.
        /// </summary>
        public bool UserSelectsFileToOpen(out string filePath)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // ShowDialog returns a nullable bool, so only an explicit true counts as a choice.
            if (openFileDialog.ShowDialog() == true)
            {
                filePath = openFileDialog.FileName;
                return true;
            }
            else
            {
                // A cancelled picker gives a null path.
                filePath = null;
                return false;
            }
        }

        /// <summary>
        /// Prompts the user for a path to save a file.
        /// </summary>
        public bool UserSelectsNewFilePath(string oldFilePath, out string newFilePath)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = "XBRL Files (*.xml)|*.xml";
            // Requires an active document; the picker opens preset to that document's current
            // path.
            saveFileDialog.FileName = ViewModel.ActiveDocument.FilePath;
            
            if (saveFileDialog.ShowDialog() == true)
            {
                newFilePath =  saveFileDialog.FileName;
                return true;
            }
            else
            {
                // A cancel gives an empty string here, not null as in UserSelectsFileToOpen.
                newFilePath = System.String.Empty;
                return false;
            }
        }

        /// <summary>
        /// Shows an error message.
        /// </summary>
        public void ErrorMessage(string msg)
        {
            MessageBox.Show(this, msg, "Error", 
                MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Asks the user whether to close a modified document.
        /// </summary>
        public bool QueryCloseModifiedDocument(DataGridDocumentViewModel document)
        {
            // The document title is placed in the warning, and only Yes allows the close.
            var msg = document.Title + " has been modified but not saved.\nDo you really want to close it?";
            MessageBoxResult result = MessageBox.Show(this, msg,  "File modified but not saved",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Asks the user whether to quit the application when documents have been modified.
        /// </summary>
        public bool QueryCloseApplicationWhenDocumentsModified()
        {
            // This function is not implemented for this example.
            return true;
        }

        /// <summary>
        /// Casts DataContext each time it is read, so DataContext must stay a MainWindowViewModel.
        /// </summary>
        MainWindowViewModel ViewModel
        {
            get
            {
                return (MainWindowViewModel)DataContext;
            }
        }

        /// <summary>
        /// Removes the first direct child of dockPnl whose exact type is Grid; a subclass of Grid
        /// is not matched because the types are compared exactly.
        /// </summary>
        private void prepareReports()
        {
            // hide start button and working tech dock panel
            UIElementCollection el = dockPnl.Children;
            Grid grid = null;

            foreach (var x in el)
            {
                if (x.GetType() == typeof(Grid))
                {
                    grid = (Grid)x;
                    break;
                }
            }

            dockPnl.Children.Remove(grid);

            // The menu is shown only once a report is being displayed.
            menu1.Visibility = Visibility.Visible;                        
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread with the view model passed as the worker argument,
        /// so it must not touch UI elements directly.
        /// </summary>
        private void CreateNewReportCommand(object sender, DoWorkEventArgs e)
        {
            MainWindowViewModel currentModel = (MainWindowViewModel)e.Argument;
            // The schema context receives the required-elements context as its third argument;
            // processing the chain fills currentModel.Commands.
            processingLayer = new SchemaProcessingContext(currentModel, null, new RequiredElementsProcessingContext(currentModel, null));
            processingLayer.ProcessDocument();
            
            // Commands run in queue order. The first failure ends the loop, and the rethrown
            // exception reaches BGThreadWorkDone through e.Error.
            foreach (SampleApp.ViewModels.Commands.ICommand command in currentModel.Commands)
            {
                try
                {
                    command.Execute();                    
                }
                catch (Exception ex)
                {
                    // Only the message is kept; the original exception type and stack trace are
                    // dropped.
                    throw new Exception(ex.Message);
                }
            }
            // The queue is cleared only when every command succeeds, so after a failure the
            // remaining commands stay on the model.
            currentModel.Commands.Clear();
            // NewFile must run on the UI thread, so it is queued on the dispatcher rather than
            // called from the worker.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
              new ThreadStart(() =>
                 {
                     ViewModel.NewFile();                     
                 }
            ));           
        }

        /// <summary>
        /// Copies the report choices onto the view model first, because the worker reads them from
        /// that model.
        /// </summary>
        public void CreateNewReport(string code, string templateName, XBRLWcfReportService.ReportService.Period period, string dateValue, string ataskType, string LEICode )
        {
            ViewModel.ReportCode = code;
            ViewModel.TemplateName = templateName;
            ViewModel.PeriodDescription = period.PeriodDescription;
            ViewModel.DateValue = dateValue;
            ViewModel.InstanceLEICode = LEICode;
            ViewModel.ReportingType = ataskType;

            // The report type follows the code exactly and is case-sensitive: "FINREP" gives
            // FINREP, "COREP" gives COREP, and anything else, including "finrep" or null, gives
            // AE.
            if(code == "FINREP")
                ViewModel.ReportType = MainWindowViewModel.ReportTypes.FINREP;
            else
                if(code == "COREP")
                ViewModel.ReportType = MainWindowViewModel.ReportTypes.COREP;
            else
                ViewModel.ReportType = MainWindowViewModel.ReportTypes.AE;

            // This worker does not report progress. Its completion goes through BGThreadWorkDone,
            // the same as opening a file.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += CreateNewReportCommand;
            bw.RunWorkerCompleted += BGThreadWorkDone;
            bw.RunWorkerAsync(ViewModel);
        }

        /// <summary>
        /// Runs on the UI thread, because the worker was started from it. On success the docking
        /// host is rebound. The progress popup is closed, and the menu and the docking host are
        /// enabled again, in every case.
        /// </summary>
        private void BGThreadWorkDone(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                MessageBox.Show(e.Result.ToString());
            else if (e.Error == null)
                showNewReport(System.String.Empty, System.String.Empty, System.String.Empty);
            else if (e.Error != null)
                MessageBox.Show("Negali atidaryti failo arba sukurti formos\nKlaida:\n" + e.Error.Message);

            // Closes the popup and enables the menu and the dock host again, whatever the outcome.
            TaskCompleted(sender, e);
        }
        /// <summary>
        /// Logs only the error message and then closes the progress popup through the dispatcher;
        /// the menu and dock host are not enabled again here.
        /// </summary>
        private void SendWorkDone(object sender, RunWorkerCompletedEventArgs e)
        {
            if(e.Error != null)
            {
                ExceptionLogging.LogFileWrite(e.Error.Message);
            }
            
            this.Dispatcher.Invoke(new Action(() => ProgressPopup.IsOpen = false));
        }       

        /// <summary>
        /// The three parameters are not read. Each call removes a Grid from dockPnl, rebinds the
        /// dock host and then reloads the layout.
        /// </summary>
        public void showNewReport(string code, string templateName, string periodDescription)
        {
            prepareReports();
            
            // Four one-way-sourced bindings connect the dock host's Panes, Documents,
            // ActiveDocument and ActivePane to the same-named model properties; PropertyChanged
            // makes any target-to-source update immediate.
            var binding = new System.Windows.Data.Binding();
            binding.Source = currentWindowModel;
            binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            binding.Path = new PropertyPath("Panes");
            avalonDockHost.SetBinding(AvalonDockHost.PanesProperty, binding);

            var binding1 = new System.Windows.Data.Binding();
            binding1.Source = currentWindowModel;
            binding1.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            binding1.Path = new PropertyPath("Documents");
            avalonDockHost.SetBinding(AvalonDockHost.DocumentsProperty, binding1);

            var binding2 = new System.Windows.Data.Binding();
            binding2.Source = currentWindowModel;
            binding2.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            binding2.Path = new PropertyPath("ActiveDocument");
            avalonDockHost.SetBinding(AvalonDockHost.ActiveDocumentProperty, binding2);

            var binding3 = new System.Windows.Data.Binding();
            binding3.Source = currentWindowModel;
            binding3.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            binding3.Path = new PropertyPath("ActivePane");
            avalonDockHost.SetBinding(AvalonDockHost.ActivePaneProperty, binding3);

            // reload 
            avalonDockHost_AvalonDockLoaded(null, new EventArgs());
        }

        /// <summary>
        /// Handles the Executed event of the New command.
        /// </summary>
        private void NewFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Only rebinds and reloads the layout; no document is created here.
            showNewReport(System.String.Empty, System.String.Empty, System.String.Empty);
        }

        /// <summary>
        /// Handles the Executed event of the Open command.
        /// </summary>
        private void OpenFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The model opens the file first, so the bindings created next see its documents.
            ViewModel.OpenFile();
            showNewReport(System.String.Empty, System.String.Empty, System.String.Empty);
        }

        /// <summary>
        /// Handles the Executed event of the Save command.
        /// </summary>
        private void SaveFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewModel.SaveFile();
        }


        /// <summary>
        /// Handles the Executed event of the SaveAs command.
        /// </summary>
        private void SaveFileAs_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewModel.SaveFileAs();
        }

        /// <summary>
        /// Handles the Executed event of the SaveAllFiles command.
        /// </summary>
        private void SaveAllFiles_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewModel.SaveAllFiles();
        }

        private void SenderViewModel_DialogResultOK(object sender, EventArgs e)
        {
            // Copies the code entered in the sender dialog back to the window model before
            // sending, so later sends and dialogs start from it.
            currentWindowModel.InstanceLEICode = ViewModel.SenderViewModel.LEICode;
            ViewModel.SendReport();
        }

        private void SenderViewModel_DialogResultCancel(object sender, EventArgs e)
        {
        }
        private void Validate_Report(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewModel.ValidateReport();
        }

        /// <summary>
        /// A MatchEvaluator that keeps the matched text and appends the platform newline, so "abc"
        /// becomes "abc" followed by "\r\n" on Windows.
        /// </summary>
        private static string InsertNewLine(Match m)
        {
            return string.Format("{0}{1}", m, Environment.NewLine);
        }

        /// <summary>
        /// Handles the Executed event of the send command.
        /// </summary>
        private void Send_Report(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The dialog opens only when the signing check passes; otherwise the command throws.
            if (SignDocumentClass.CheckXSign())
            {
                SenderView senderView = new SenderView();
                // The sender model is created once and reused, so its state carries over between
                // sends.
                if (ViewModel.SenderViewModel == null)
                    ViewModel.SenderViewModel = new SenderViewModel();
                ViewModel.SenderViewModel.LEICode = currentWindowModel.InstanceLEICode;
                // Removing the handlers before adding them keeps exactly one subscription each,
                // however often the dialog is opened; removing a handler that was never added does
                // nothing.
                ViewModel.SenderViewModel.DialogResultOK -= SenderViewModel_DialogResultOK;
                ViewModel.SenderViewModel.DialogResultCancel -= SenderViewModel_DialogResultCancel;

                ViewModel.SenderViewModel.DialogResultOK += SenderViewModel_DialogResultOK;
                ViewModel.SenderViewModel.DialogResultCancel += SenderViewModel_DialogResultCancel;

                senderView.DataContext = ViewModel.SenderViewModel;
                senderView.Owner = this;
                // Modal: the OK or Cancel handler runs while this call is still waiting.
                senderView.ShowDialog();
            }
            else
                throw new Exception("Does not pass registartion");

        }        
        
        /// <summary>
        /// Keeps the Z-axis dialog open while its error list has entries, unless its result is
        /// explicitly false or the list is null.
        /// </summary>
        private void addRowToOpenZAxis_Closing(object sender, CancelEventArgs e)
        {
            AddRowToOpenZAXis addRowToOpenZAXis = (AddRowToOpenZAXis)sender;
            if (addRowToOpenZAXis.DialogResult == false || addRowToOpenZAXis.ErrorCount == null)
                return;
            if (addRowToOpenZAXis.ErrorCount.Count() > 0)
                e.Cancel = true;
        }

        private void addRowToOpenAxis_Closing(object sender, CancelEventArgs e)
        {
            AddRowToOpenAxisView addRowToOpenAxisView = (AddRowToOpenAxisView)sender;
            // The method returns when the result is explicitly false or the error list is null. A
            // null result, as when the window is closed from its title bar, still goes through the
            // error check.
            if (addRowToOpenAxisView.DialogResult == false || addRowToOpenAxisView.ErrorCount == null)
                return;
            if (addRowToOpenAxisView.ErrorCount.Count() > 0)
                e.Cancel = true;
        }

        public void ChangeTemplateDialog()
        {
            ChangeTemplateView changeTemplateView = new ChangeTemplateView();
               
            if(changeTemplateView.ShowDialog().Value)
            {
                // Read by CreateOpenReportCommand when it builds the change-template context; it
                // stays true for all later opens.
                changedTemplateFlag = true;
                CheangedTemplate = changeTemplateView.SelectedTemplate;
                // Asks the user for a file and reopens it with the new template.
                OpenCurrentFile();
            }            
        }
        public void ChangeDateDialog()
        {
            ChangeDateView changeDateView = new ChangeDateView();

            // changedDateFlag must be set before OpenCurrentFile, which passes it to the
            // change-template context. Both flags stay set for later opens.
            if (changeDateView.ShowDialog().Value)
            {
                ChangedDateTime = changeDateView.SelectedDate;
                changedDateFlag = true;
                OpenCurrentFile();
            }
        }

        public bool InsertRowToOpenAxis(DataRow dataRow)
        {
            // The Closing handler is attached before ShowDialog, so a close attempt while errors
            // remain is cancelled and the dialog stays open.
            AddRowToOpenAxisView addRowToOpenAxisView = new AddRowToOpenAxisView(dataRow);
            addRowToOpenAxisView.Closing += new CancelEventHandler(addRowToOpenAxis_Closing);
            addRowToOpenAxisView.Owner = this;
                   
            // Returns the dialog's final result.
            return addRowToOpenAxisView.ShowDialog().Value;        
        }

        public bool InsertRowToOpenZAxis(string label, ref string newElement)
        {
            AddRowToOpenZAXis addRowToOpenZAXis = new AddRowToOpenZAXis(label, ref newElement);
            addRowToOpenZAXis.Closing += new CancelEventHandler(addRowToOpenZAxis_Closing);
            addRowToOpenZAXis.Owner = this;
            bool? dialogResult = addRowToOpenZAXis.ShowDialog();
            // The dialog's final name is copied back even when the dialog was cancelled, so the
            // caller must check the return value before using newElement.
            newElement = addRowToOpenZAXis.CurrentName;
            return dialogResult.Value;
        }

        /// <summary>
        /// Handles the Executed event of the Close command.
        /// </summary>
        private void CloseFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewModel.CloseFile();
        }


        /// <summary>
        /// Handles the Executed event of the CloseAll command.
        /// </summary>
        private void CloseAllFiles_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewModel.CloseAllFiles();
        }


        /// <summary>
        /// Handles the Executed event of the ShowAllPanes command.
        /// </summary>
        private void ShowAllPanes_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewModel.ShowAllPanes();
        }


        /// <summary>
        /// Handles the Executed event of the HideAllPanes command.
        /// </summary>
        private void HideAllPanes_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewModel.HideAllPanes();
        }


        /// <summary>
        /// Handles the Executed event of the Exit command.
        /// </summary>
        private void Exit_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Close();
        }

        #region Layout File I/O

        /// <summary>
        /// Relative path, resolved against the process working directory, not the executable
        /// folder.
        /// </summary>
        static readonly string LayoutFileName = "LayoutFile.xml";
        static readonly string DefaultLayoutResourceName = "SampleApp.Resources.DefaultLayoutFile.xml";

        /// <summary>
        /// Restores the AvalonDock layout from the layout file or the default layout resource.
        /// </summary>
        private void avalonDockHost_AvalonDockLoaded(object sender, EventArgs e)
        {
            // A saved layout file wins; the embedded default is used only when no such file
            // exists.
            if (File.Exists(LayoutFileName))
            {
                avalonDockHost.DockingManager.RestoreLayout(LayoutFileName);
            }
            else
            {
                System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                using (System.IO.Stream stream = thisAssembly.GetManifestResourceStream(DefaultLayoutResourceName))
                {
                    avalonDockHost.DockingManager.RestoreLayout(stream);
                }
            }
        }

        #endregion // Layout File I/O

        /// <summary>
        /// Called when a document is closed in AvalonDock.  This allows an 
        /// opportunity to cancel the close operation.
        /// </summary>
        private void avalonDockHost_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // Every document in the dock host must be a DataGridDocumentViewModel, because the
            // direct cast throws for any other type.
            DataGridDocumentViewModel model = (DataGridDocumentViewModel)e.Document;
            if (!ViewModel.QueryCanCloseFile(model))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Called when the application is closing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window stays open when the model refuses to close.
            if (!ViewModel.OnApplicationClosing())
            {
                e.Cancel = true;
            }
        }

        private void dataGrid1_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            DataRowColumn col = new DataRowColumn(e.PropertyName);
            col.Header = e.Column.Header;
            col.CellTemplate = (DataTemplate)Resources["MyDataTemplate"];
            // The ZAxis column is hidden, but because its name is not "Straipsniai" it still
            // receives the numeric edit settings below.
            if(e.PropertyName == "ZAxis")
            {
                col.Width = 0;
                col.Visibility = Visibility.Collapsed;
            }
            if (e.PropertyName != "Straipsniai")
            {
                col.CellEditingTemplate = (DataTemplate)Resources["MyEditDataTemplate"];
                col.HeaderStyle = (Style)Resources["WrappedColumnHeaderStyle"];
                col.CellStyle = (Style)Resources["CellRightAlign"];
                ((Binding)((DataGridTextColumn)e.Column).Binding).Converter = new FactConverter();
                Binding binding = (Binding)((DataGridBoundColumn)e.Column).Binding;                   
                // Two decimals are always shown and leading zeros are dropped except the last one,
                // so 1234.5 shows as "1234.50" and 0.5 as "0.50".
                binding.StringFormat = "####0.00";
                // UpdateRule runs after the source value has been updated, and
                // ValidatesOnDataErrors also reports the row item's IDataErrorInfo errors.
                binding.ValidationRules.Add(new UpdateRule()
                {
                    ValidationStep = System.Windows.Controls.ValidationStep.UpdatedValue
                });
                binding.ValidatesOnDataErrors = true;
            }
            else
            {
                // This column gets its own template and a fixed width of 240 instead of the
                // numeric settings.
                col.CellTemplate = (DataTemplate)Resources["StraipsniaiDataTemplate"];
                col.Width = 240;
            }
            e.Column = col;
        }

        private void zOrdinateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ReportDataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ReportDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Rows whose item is not a DataRowView are ignored.
            System.Data.DataRowView dataRowView = e.Row.Item as System.Data.DataRowView;
            if (dataRowView != null)
            {
                // DisplayIndex is used as the data column index, so this relies on the displayed
                // column order matching the DataTable column order.
                XBRLWcfReportService.ReportService.ReportTableCell cell = 
                    (XBRLWcfReportService.ReportService.ReportTableCell)dataRowView[e.Column.DisplayIndex];
                // In a combo box cell, any value containing the text "ComboBoxItem" is replaced
                // with an empty string before the edit is committed.
                if (cell.Value != null && cell.IsComboBoxCell)
                    if (cell.Value.IndexOf("ComboBoxItem") > -1)
                        cell.Value = "";
                cell.EndEdit();  
            }
        }

        private void ReportDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Assumes every row item is a DataRowView; the row is not null-checked.
            System.Data.DataRowView dataRowView = e.Row.Item as System.Data.DataRowView;
            object[] cells = dataRowView.Row.ItemArray;
            // A fresh snapshot of the row's cells is taken at every edit start; items that are not
            // ReportTableCell, such as plain strings, are skipped.
            currentWindowModel.EditedTableRow = new List<XBRLWcfReportService.ReportService.ReportTableCell>();
            foreach (var item in cells)
            {
                if(item is XBRLWcfReportService.ReportService.ReportTableCell)
                    currentWindowModel.EditedTableRow.Add((XBRLWcfReportService.ReportService.ReportTableCell)item);
            }

            // BeginEdit is called only when the edited column holds a ReportTableCell, which pairs
            // it with EndEdit in ReportDataGrid_CellEditEnding.
            if (dataRowView[e.Column.DisplayIndex] is XBRLWcfReportService.ReportService.ReportTableCell)
            {
                XBRLWcfReportService.ReportService.ReportTableCell cell =
                    (XBRLWcfReportService.ReportService.ReportTableCell)dataRowView[e.Column.DisplayIndex];
                cell.BeginEdit();
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenCurrentFile();            
        }

        /// <summary>
        /// Raised from the worker thread; TaskStarted marshals the UI changes itself.
        /// </summary>
        private void OnTaskStarting()
        {
            TaskStarting(this, EventArgs.Empty);
        }

        private void TaskStarted(object sender, EventArgs e)
        {
            // Invoke blocks the caller until the UI thread has opened the popup and disabled the
            // menu and dock host.
            this.Dispatcher.Invoke(new Action(() => 
            {
                ProgressPopup.IsOpen = true;
                menu1.IsEnabled = false;
                avalonDockHost.IsEnabled = false;
            }));            
        }

        private void TaskCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Undoes TaskStarted. BGThreadWorkDone and the view models both call it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                ProgressPopup.IsOpen = false;
                menu1.IsEnabled = true;
                avalonDockHost.IsEnabled = true;
            }));
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Copies the percentage straight into the progress bar, so the values should fall
            // within the bar's minimum and maximum.
            this.Dispatcher.Invoke(new Action(() => ProgressBar.Value = e.ProgressPercentage));
        }

        /// <summary>
        /// Starting with an empty delegate keeps the event from being null, so OnTaskStarting can
        /// raise it without a check.
        /// </summary>
        public event EventHandler TaskStarting = delegate {};
        bool firstTime = false;

        /// <summary>
        /// Set once in the constructor to the same model that becomes the DataContext.
        /// </summary>
        public MainWindowViewModel currentWindowModel = null;
        /// <summary>
        /// Both flags start false and are only ever set to true, by the change dialogs.
        /// </summary>
        private bool changedTemplateFlag = false;
        private bool changedDateFlag = false;

        /// <summary>
        /// The worker body for opening a file. Unlike the new-report path, command failures are not
        /// wrapped, so e.Error carries the original exception.
        /// </summary>
        private void CreateOpenReportCommand(object sender, DoWorkEventArgs e)
        {
            OnTaskStarting();

            MainWindowViewModel currentModel = (MainWindowViewModel)e.Argument;

            // Opened files are always treated as COREP here, whatever ReportType held before.
            currentModel.ReportType = MainWindowViewModel.ReportTypes.COREP;

            // The load context wraps the element context, which wraps the schema context; the
            // schema context's third argument is the change-template context, which receives both
            // change flags.
            processingLayer = new LoadXmlFileContext(currentModel, new ElementProcessingContext(currentModel, new SchemaProcessingContext(currentModel, null,
                new ChangeTemplateProcessingContext(currentModel, null, changedDateFlag, changedTemplateFlag))
                , currentModel.FileName), currentModel.FileName);

            processingLayer.ProcessDocument();
            // Commands queued by the chain run in order. On an exception the queue is not cleared.
            foreach (SampleApp.ViewModels.Commands.ICommand command in currentModel.Commands)
            {
                command.Execute();

            }

            currentModel.Commands.Clear();

            // NewFile is queued to the UI thread, as in the new-report worker.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                     new ThreadStart(() =>
                     {
                         ViewModel.NewFile();    
                     }
            ));
        }

        /// <summary>
        /// The path is stored on the model before the worker starts, because the worker reads
        /// FileName from the model it is given.
        /// </summary>
        private void OpenCurrentFile(string filePath)
        {
            MainWindowViewModel currentModel = ViewModel;
            currentModel.FileName = filePath;

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += CreateOpenReportCommand;
            // Progress must be enabled here for the ProgressChanged handler to receive reports.
            bw.WorkerReportsProgress = true;
            bw.ProgressChanged += ProgressChanged;
            bw.RunWorkerCompleted += BGThreadWorkDone;
            bw.RunWorkerAsync(currentModel);
        }

        /// <summary>
        /// The catch covers only the picker and starting the worker; exceptions inside the worker
        /// reach BGThreadWorkDone instead.
        /// </summary>
        private void OpenCurrentFile()
        {
            string filePath = null;
            try
            {
                if (UserSelectsFileToOpen(out filePath))
                {
                    OpenCurrentFile(filePath);
                }
            }
            catch (Exception ex)
            {
                // filePath is still null here if the picker itself failed.
                MessageBox.Show("Negali atidaryti failo " + filePath + "\nKlaida:\n" + ex.ToString());
            }
        }
        /// <summary>
        /// Hides the first row when its second item is an open cell. Any cast or index failure is
        /// ignored, and the row stays visible.
        /// </summary>
        private void ReportDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                if (e.Row.Item is System.Data.DataRowView)
                {
                    int index = e.Row.GetIndex();
                    if (((XBRLWcfReportService.ReportService.ReportTableCell)((System.Data.DataRowView)(e.Row.Item)).Row.ItemArray[1]).IsOpenCell && index == 0)
                    {
                        e.Row.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception)
            {
            }
           
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The TextBox Tag must hold a ReportTableCell. A typed cell left blank shows a message,
        /// but its text is kept.
        /// </summary>
        private void tbName_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            XBRLWcfReportService.ReportService.ReportTableCell cell = (XBRLWcfReportService.ReportService.ReportTableCell)tb.Tag;
            if (cell.IsTyped)
            {
                if (string.IsNullOrWhiteSpace(tb.Text))
                {
                    MessageBox.Show("Laukas turi būti užpildytas");
                    e.Handled = true;
                }
            }

            if (cell.DomainMemberList != null)
            {
                // The data type comes from the first metric member found across all value lists of
                // the cell's domain members.
                var metric = cell.DomainMemberList.SelectMany(c => c.Value).Where(d => d.IsMetric).FirstOrDefault();
                if (metric != null)
                {
                    var item = metric.MetricDataType;

                    // Empty text or a missing type code skips the format checks, so a blank value
                    // always passes them.
                    if (item.TypeCode == null || string.IsNullOrEmpty(tb.Text))
                        return;

                    // Type codes are compared case-insensitively: "p" is checked with IsDecimal
                    // and "m" with IsNumber. Invalid text is cleared after the message.
                    if (item.TypeCode.ToLower() == "p")
                    {
                        if (!IsDecimal(tb.Text))
                        {
                            MessageBox.Show("Neteisingas duomenų formatas");
                            tb.Clear();
                            e.Handled = true;
                        }
                    }
                    if (item.TypeCode.ToLower() == "m")
                    {
                        if (!IsNumber(tb.Text))
                        {
                            MessageBox.Show("Neteisingas duomenų formatas");
                            tb.Clear();
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        private void tbName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Blocks the space and comma keys in these boxes.
            if (e.Key == Key.Space || e.Key == Key.OemComma) e.Handled = true;
        }

        /// <summary>
        /// Allows at most 13 characters, then requires an optional leading minus followed only by
        /// digits, at least one. For example, "-123" passes, while "12.5", "1-2" and "-" fail.
        /// </summary>
        public static bool IsNumber(string strNumber)
        {
            // The minus sign counts toward the 13-character limit, so 13 digits pass but a minus
            // followed by 13 digits fails.
            if (strNumber.Length > 13) return false;
            Regex objNotIntPattern = new Regex("[^0-9.-]");
            Regex objNotIntPattern1 = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
            Regex objNotIntPattern2 = new Regex("[0-9]*[-][0-9]*[-][0-9]*");
            String strValidNumberPattern = "^[-]?[0-9]+$";
            Regex objNumberPattern =
            new Regex("(" + strValidNumberPattern + ")");
            return
            !objNotIntPattern.IsMatch(strNumber) &&
            !objNotIntPattern1.IsMatch(strNumber) &&
            !objNotIntPattern2.IsMatch(strNumber) &&
            objNumberPattern.IsMatch(strNumber);
        }

        /// <summary>
        /// Requires 1 to 4 integer digits, a dot and 2 to 9 decimals, with an optional sign:
        /// "12.50" and "-1234.123" pass, while "12.5", "12" and "12345.00" fail.
        /// </summary>
        private bool IsDecimal(string s)
        {
            Regex objDecimalPattern = new Regex("^[-+]?\\d{1,4}[\\.]\\d{2,9}?$");
            return objDecimalPattern.IsMatch(s);
        }

        private bool IsSpecialSimb(string s)
        {
            // True when the text starts with a plus sign.
            Regex objSpecialPattern = new Regex("^[+]");
            return objSpecialPattern.IsMatch(s);
        }
        private bool IsAlphabetic(string s)
        {
            // True only for a non-empty run of ASCII letters, so accented letters and digits give
            // false.
            Regex objAlphaPattern = new Regex("^[a-zA-Z]+$");
            return objAlphaPattern.IsMatch(s);
        }
        /// <summary>
        /// Filters text as it is typed, before it reaches the box; e.Text is only the new input and
        /// tb.Text still holds the old content.
        /// </summary>
        private void tbName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.Tag != null)
            {
                XBRLWcfReportService.ReportService.ReportTableCell cell = (XBRLWcfReportService.ReportService.ReportTableCell)tb.Tag;
                if (cell.DomainMemberList != null)
                {
                    var metric = cell.DomainMemberList.SelectMany(c => c.Value).Where(d => d.IsMetric).FirstOrDefault();
                    if (metric != null)
                    {
                        var item = metric.MetricDataType;
                        if (item.TypeCode == null)
                            return;

                        // For any type code other than s, e or b, input that is all ASCII letters
                        // or that starts with a plus sign is rejected.
                        if (item.TypeCode.ToLower() != "s" && item.TypeCode.ToLower() != "e" &&
                                item.TypeCode.ToLower() != "b")
                        {
                            if (IsAlphabetic(e.Text))
                                e.Handled = true;
                            if (IsSpecialSimb(e.Text))
                                e.Handled = true;
                        }

                        // For "p", each character must be a digit, a dot or a minus; the position
                        // of the minus is left for the LostFocus check.
                        if (item.TypeCode.ToLower() == "p")
                        {
                            string data = e.Text;

                            for (int i = 0; i < data.Length; i++)
                            {
                                char letter = data[i];

                                if ((!Char.IsDigit(letter))
                                         && (letter != '.') && (letter != '-'))
                                {
                                    e.Handled = true;
                                }
                                if (letter == '.')
                                {
                                    // Split returns more than one part only when the box already
                                    // holds a dot, so "12.3" splits in two and a second dot is
                                    // refused.
                                    if ((tb.Text.Split(new char[] { '.' })).Count() > 1)
                                        e.Handled = true;
                                }
                            }
                        }
                        // For "m", only digits and minus signs get through.
                        if (item.TypeCode.ToLower() == "m")
                        {

                            string data = e.Text;

                            for (int i = 0; i < data.Length; i++)
                            {
                                char letter = data[i];

                                if ((!Char.IsDigit(letter))
                                         && (letter != '-'))
                                {
                                    e.Handled = true;
                                }
                            }

                        }
                    }
                }
            }        
        }

        private void ReportDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void viewComboBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Walks up the visual tree starting from the element itself and returns the first element
        /// of type T, or null at the root.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        /// <summary>
        /// Reacts only when the focused element is exactly a DataGridCell and not a child inside
        /// the cell.
        /// </summary>
        private void DataGrid_CellGotFocus(object sender, RoutedEventArgs e)
        {
            // Lookup for the source to be DataGridCell
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                // Assumes the cell's DataContext is a ReportTableCell; combo box cells are left
                // for their own control to handle.
                if (((XBRLWcfReportService.ReportService.ReportTableCell)(e.OriginalSource as DataGridCell).DataContext).IsComboBoxCell)
                    return;
                DataGrid dg = (DataGrid)sender;
               
                // Starts the Edit on the row;
                dg.BeginEdit(e);
                // After editing starts, focus moves to the first Control in the cell's template,
                // so typing goes straight into the editor.
                Control control = GetFirstChildByType<Control>(e.OriginalSource as DataGridCell);
                if (control != null)
                {
                    control.Focus();                    
                }
            }
        }


        /// <summary>
        /// A depth-first search that tests each child before that child's descendants. It never
        /// tests prop itself and returns null when nothing matches.
        /// </summary>
        private T GetFirstChildByType<T>(DependencyObject prop) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(prop); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(prop, i);

                if (child == null)
                    continue;

                T castedProp = child as T;
                if (castedProp != null)
                    return castedProp;

                castedProp = GetFirstChildByType<T>(child);

                if (castedProp != null)
                    return castedProp;
            }

            return null;
        }

        /// <summary>
        /// Being a preview event, this runs before the grid's own Enter handling. Marking it
        /// handled makes Enter move focus to the next element instead.
        /// </summary>
        private void ReportDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement source = e.OriginalSource as UIElement;            
            if (e.Key == Key.Return && source != null)
            {
                e.Handled = true;
                source.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void ReportDataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
        }


        private void InsertNewTypedZ_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focusing the button takes focus away from the element that held it, so that element
        /// receives its LostFocus event.
        /// </summary>
        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button button = (Button)sender;
            if (!button.IsFocused)
                button.Focus();
        }
    }
}
