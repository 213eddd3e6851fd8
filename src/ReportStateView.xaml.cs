/*
 * Lists reports for a period, template and date range, split into approved and in-progress lists,
 * and lets the user view a report's errors or save an approved report. Each request goes through
 * currentReportStateViewModel. The reply comes back as an XmlReader through an event on the main
 * window's view model, and the handlers pass it to the UI thread with Dispatcher.Invoke, where one
 * of the proc methods reads it. The task events of currentReportStateViewModel open, fill and
 * close ProgressPopup. The report list event is wired only inside loadReports, so no list arrives
 * before that method has run once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using SampleApp.ViewModels;
using SampleApp.Helper;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using SampleApp.ViewModels.Commands.Lib;
using System.Xml.Linq;


namespace SampleApp
{
    /// <summary>
    /// Interaction logic for ReportStateView.xaml
    /// </summary>
    public partial class ReportStateView : UserControl
    {
        /// <summary>
        /// Range bounds in yyyy.MM.dd form. They are set by refreshReports and
        /// refreshChangedReports and sent by loadReports.
        /// </summary>
        private String dateStart;
        private String dateEnd;
        /// <summary>
        /// Replaced in the constructor by the main window's shared view model and used only as the
        /// DataContext.
        /// </summary>
        IReportViewModels reportStateViewModel = new ReportStateViewModel();
        /// <summary>
        /// A separate instance that runs the requests; its task events drive the progress popup.
        /// </summary>
        ReportStateViewModel currentReportStateViewModel = new ReportStateViewModel();
        /// <summary>
        /// Both stay null until loadReports first runs. ShowReportErrors and documentProcessing
        /// reset mainWindViewModel from the window on each call.
        /// </summary>
        MainWindowViewModel mainWindViewModel = null;
        MainWindow mainWind = null;
        String repPeriod = "''";
        String s_repCode = "";
        String s_month="";
        String s_day="";
        /// <summary>
        /// Id of the approved report last chosen in receiveReport_Click.
        /// </summary>
        String s_trnwww = String.Empty;
        bool retrieveflag = false;

        public ReportStateView()
        {
            InitializeComponent();
            // Sets the range to the last six months, from midnight at the start to the end of
            // today.
            dateTimePickerStart.Text = DateTime.Now.AddMonths(-6).ToShortDateString() + " 00:00:00";
            dateTimePickerEnd.Text = DateTime.Now.ToShortDateString() + " 23:59:59";
            MainWindow mw = (MainWindow)Application.Current.MainWindow;
            reportStateViewModel = mw.mainWindow.currentWindowModel.ReportStateViewModel;

            // Runs after the pickers are set, so dateStart and dateEnd take their first values
            // from them.
            refreshReports();
            this.DataContext = reportStateViewModel;
        }

        /// <summary>
        /// Turns each picker's selected date into yyyy.MM.dd, padding month and day to two digits,
        /// so month 3 and day 7 end as "03.07". A picker with no date leaves its bound as it was.
        /// </summary>
        private void refreshChangedReports()
        {
            DateTime? dt = dateTimePickerEnd.SelectedDate;
            DateTime? dt1 = dateTimePickerStart.SelectedDate;
                if (dt.HasValue)
                {
                    s_month = dt.Value.Month.ToString() ?? "";
                    s_day = dt.Value.Day.ToString() ?? "";
                    if (s_month.Length == 1) s_month = "0" + s_month;
                    if (s_day.Length == 1) s_day = "0" + s_day;
                    dateEnd = dt.Value.Year + "."+ s_month +"." + s_day;
                }
                if (dt1.HasValue)
                {
                    s_month = dt1.Value.Month.ToString() ?? "";
                    s_day = dt1.Value.Day.ToString() ?? "";
                    if (s_month.Length == 1) s_month = "0" + s_month;
                    if (s_day.Length == 1) s_day = "0" + s_day;
                    dateStart = dt1.Value.Year + "." + s_month + "." + s_day;
                }
        }

        /// <summary>
        /// Uses the same formatting as refreshChangedReports but reads each picker's DisplayDate, a
        /// non-nullable DateTime, so both bounds always get a value.
        /// </summary>
        private void refreshReports()
        {
            s_month = dateTimePickerEnd.DisplayDate.Month.ToString() ?? "";
            s_day = dateTimePickerEnd.DisplayDate.Day.ToString() ?? "";
            if (s_month.Length == 1) s_month = "0" + s_month;
            if (s_day.Length == 1) s_day = "0" + s_day;
            dateEnd = dateTimePickerEnd.DisplayDate.Year + "." + s_month + "." + s_day;
            s_month = dateTimePickerStart.DisplayDate.Month.ToString() ?? "";
            s_day = dateTimePickerStart.DisplayDate.Day.ToString() ?? "";
            if (s_month.Length == 1) s_month = "0" + s_month;
            if (s_day.Length == 1) s_day = "0" + s_day;
            dateStart = dateTimePickerStart.DisplayDate.Year + "." + s_month + "." + s_day;            
        }

        private void reportings_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the second item once the combo box has loaded.
            reportings.SelectedIndex = 1;
        }

        /// <summary>
        /// These three handlers may be raised off the UI thread. Dispatcher.Invoke runs each change
        /// on the UI thread and waits until it is done.
        /// </summary>
        void TaskStarted(object sender, System.EventArgs e)
        {
            this.Dispatcher.Invoke(
            new Action(() => this.ProgressPopup.IsOpen = true));
        }

         void TaskCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(
            new Action(() => this.ProgressPopup.IsOpen = false));
        }

         void ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke(
            new Action(() => this.ProgressBar.Value = e.ProgressPercentage));
        }  

  
        /// <summary>
        /// Subscribes to the list event only once, when mainWind is first set. The task handlers
        /// are removed before they are added, so each stays subscribed once.
        /// </summary>
        private void loadReports(object sender, RoutedEventArgs e)
        {  
            // Runs first so the request uses the dates now in the pickers.
            refreshChangedReports();
            Window wind = Window.GetWindow(this);
            // Only the first call wires the list event, so later calls add no more handlers and
            // the list is built once per reply.
            if (mainWind == null)
            {
                mainWind = (MainWindow)wind;
                mainWindViewModel = mainWind.currentWindowModel;
                mainWindViewModel.SendingReportsListEvent += new SendingReportsListEventHandler(mainWindViewModel_SendingReportsListEvent);
            }

            Template temp = (Template)templates.SelectedItem;
            Period per = ((Period)Periods.SelectedItem);
            // Without a template or period nothing is requested, though the list event is already
            // wired by then.
            if (temp == null || per == null)
                return;
            // Removing before adding works because delegates with the same target and method are
            // equal.
            currentReportStateViewModel.TaskStarting -= new EventHandler(TaskStarted);
            currentReportStateViewModel.ProgressChanged -= new ProgressChangedEventHandler(ProgressChanged);
            currentReportStateViewModel.TaskCompleted -= new RunWorkerCompletedEventHandler(TaskCompleted);
            currentReportStateViewModel.TaskStarting += new EventHandler(TaskStarted);
            currentReportStateViewModel.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            currentReportStateViewModel.TaskCompleted += new RunWorkerCompletedEventHandler(TaskCompleted);
            // dateStart and dateEnd must already hold yyyy.MM.dd values.
            currentReportStateViewModel.LoadReportsInformation(per.PeriodDescription, temp.TemplateName, dateStart, dateEnd, mainWindViewModel);
        }

        void mainWindViewModel_SendingReportsListEvent(object source, System.Xml.XmlReader xmlReader)
        {
            // The reader is passed to listcreatorproc on the UI thread, since that method changes
            // the list controls.
            this.Dispatcher.Invoke(
            new createlistcontroldelegate(listcreatorproc), xmlReader);
        }


        /// <summary>
        /// Reads the whole reply into an XmlDocument and closes the reader, then numbers each
        /// reportError element by the value of its third attribute. With no such elements a message
        /// box is shown; otherwise the numbered list goes to a modal Dialog.
        /// </summary>
        private void reportlisterrorproc(System.Xml.XmlReader xmlReader)
        {
            XmlDocument newReportList = new XmlDocument();
            newReportList.Load(xmlReader);
            xmlReader.Close();
            var result = String.Empty;
            int i = 0;
            
            XmlNodeList errorlist = newReportList.GetElementsByTagName("reportError");
            if (errorlist != null)
            {
                if (errorlist.Count == 0)
                {
                    MessageBox.Show("Ataskaitoje klaidų nerasta.");
                }
                else
                {
                    foreach (XmlElement nd in errorlist)
                    {
                        i++;
                        // Two errors give "1. first\r\n2. second\r\n", which Dialog splits at the
                        // line breaks into one paragraph each.
                        result += i.ToString() + ". " + nd.Attributes[2].Value + "\r\n";
                    }

                    Dialog d = new Dialog(result);
                    d.ShowDialog();
                }
            }
        }

        void mainWindViewModel_SendingReportErrorEvent(object source, System.Xml.XmlReader xmlReader)
        {
            // Passes the reader to reportlisterrorproc on the UI thread, where the dialog is
            // shown.
            this.Dispatcher.Invoke(
            new reportlisterrordelegate(reportlisterrorproc), xmlReader);
        }

        /// <summary>
        /// Rebuilds both lists from the reply. Each node named reports becomes a ReportItemState,
        /// placed in approvedReports when its fourth attribute is exactly "T" and in
        /// inProgressReports otherwise.
        /// </summary>
        void listcreatorproc(System.Xml.XmlReader xmlReader)
        {
                approvedReports.Items.Clear();
                inProgressReports.Items.Clear();
                // The names set here are overwritten for each report node and never reach a list.
                string[] reportAttributes = new string[6];
                reportAttributes[0] = "ataskData";
                reportAttributes[1] = "repCode";
                reportAttributes[2] = "busena";
                reportAttributes[3] = "patvirtinta";
                reportAttributes[4] = "trnwww";
                reportAttributes[5] = "yra_perspejimu";
                while (xmlReader.Read())
                {
                    if (xmlReader.Name == "reports")
                    {
                        // Attributes are read by position: attribute 1 goes to slot 0 and
                        // attribute 0 to slot 1. The constructor below takes slot 1 first, so it
                        // receives attributes 0 to 5 in document order.
                        reportAttributes[0] = xmlReader.GetAttribute(1);
                        reportAttributes[1] = xmlReader.GetAttribute(0);
                        reportAttributes[2] = xmlReader.GetAttribute(2);
                        reportAttributes[3] = xmlReader.GetAttribute(3);
                        reportAttributes[4] = xmlReader.GetAttribute(4);
                        reportAttributes[5] = xmlReader.GetAttribute(5);
                        if (reportAttributes[3] == "T")
                        {
                            approvedReports.Items.Add(new ReportItemState(reportAttributes[1], reportAttributes[0], reportAttributes[2], reportAttributes[3], reportAttributes[4] , reportAttributes[5]));
                        }
                        else
                        {
                            inProgressReports.Items.Add(new ReportItemState(reportAttributes[1], reportAttributes[0], reportAttributes[2], reportAttributes[3], reportAttributes[4], reportAttributes[5]));
                        }
                    }
                }
                // The reader is closed only after the whole reply has been read.
                xmlReader.Close();
            
        }

        /// <summary>
        /// A double click with no selection does nothing.
        /// </summary>
        private void inProgressReports_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (inProgressReports.SelectedItem == null)
                return;
            ReportItemState reportItemState = (ReportItemState)inProgressReports.SelectedItem;
            // Trn_WWW is the report id used to ask for its errors.
            ShowReportErrors(reportItemState.Trn_WWW);
        }

        /// <summary>
        /// Removes the error handler before adding it, so each reply shows the error dialog once.
        /// </summary>
        private void ShowReportErrors(string ps_trnwww){
            Window wind = Window.GetWindow(this);
            MainWindow mainWindow = (MainWindow)wind;
            // Taken from the window on each call, so this works even if loadReports has not run.
            mainWindViewModel = mainWindow.currentWindowModel;
            mainWindViewModel.SendingReportErrorEvent -= new SendingReportErrorHandler(mainWindViewModel_SendingReportErrorEvent);
            mainWindViewModel.SendingReportErrorEvent += new SendingReportErrorHandler(mainWindViewModel_SendingReportErrorEvent);
            // The errors arrive later through SendingReportErrorEvent and are shown by
            // reportlisterrorproc.
            currentReportStateViewModel.ShowErrorReports(ps_trnwww , mainWindow.currentWindowModel);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Removes the receive and task handlers before adding them, so each reply raises the save
        /// dialog once.
        /// </summary>
        private void documentProcessing(string s_trnwww)
        {
            Window wind = Window.GetWindow(this);
            MainWindow mainWindow = (MainWindow)wind;
            mainWindViewModel = mainWindow.currentWindowModel;
            mainWindViewModel.ReceiveReportEvent -= new SendingReportErrorHandler(mainWindViewModel_ReceiveReportEvent);
            mainWindViewModel.ReceiveReportEvent += new SendingReportErrorHandler(mainWindViewModel_ReceiveReportEvent);
            currentReportStateViewModel.TaskStarting -= new EventHandler(TaskStarted);
            currentReportStateViewModel.ProgressChanged -= new ProgressChangedEventHandler(ProgressChanged);
            currentReportStateViewModel.TaskCompleted -= new RunWorkerCompletedEventHandler(TaskCompleted);
            currentReportStateViewModel.TaskStarting += new EventHandler(TaskStarted);
            currentReportStateViewModel.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            currentReportStateViewModel.TaskCompleted += new RunWorkerCompletedEventHandler(TaskCompleted);
            // The report arrives later through ReceiveReportEvent and is handled by
            // getmessageidproc, which offers to save it.
            currentReportStateViewModel.GetReport(s_trnwww, mainWindow.currentWindowModel);
        }

        /// <summary>
        /// Takes the uservalue attribute of the first reportMsgId node, or an empty string if there
        /// is none, and hands it to GetReportFromSignedDocument. The returned element is written
        /// only if the user confirms the save dialog.
        /// </summary>
        private void getmessageidproc(System.Xml.XmlReader xmlReader)
        {
            string s1 = string.Empty;
            while (xmlReader.Read())
            {
                if (xmlReader.Name == "reportMsgId")
                {
                    s1 = xmlReader.GetAttribute("uservalue");
                    break;
                }
            }
            XmlElementsUtility x = new XmlElementsUtility();
            XElement xe = x.GetReportFromSignedDocument(s1);
            //File SAVE DIALOG
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.DefaultExt = "xml";
            // Only .xml files are listed, and a name typed without an extension gets .xml added.
            sfd.Filter = "XBRL file|*.xml";
            String filePath = String.Empty;
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog gives a
            // value other than true and nothing is saved.
            if (sfd.ShowDialog() == true)
            {
                filePath = sfd.FileName;
                // Save document
                xe.Save(filePath);
            }
        }

        void mainWindViewModel_ReceiveReportEvent(object source, System.Xml.XmlReader xmlReader)
        {
            this.Dispatcher.Invoke(
            new getmessageiddelegate(getmessageidproc), xmlReader);
        }

        /// <summary>
        /// Does nothing when no approved report is selected.
        /// </summary>
        private void receiveReport_Click(object sender, RoutedEventArgs e)
        {
            if (approvedReports.SelectedItem == null)
                return;
            retrieveflag = true;
            ReportItemState rep = (ReportItemState)approvedReports.Items[approvedReports.SelectedIndex];
            s_trnwww = rep.Trn_WWW;
            // Only exceptions thrown while the request is being started are shown here; the reply
            // is handled later.
            try
            {
                documentProcessing(s_trnwww);
            }
            catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Dispatcher.Invoke takes a delegate, so each proc gets a type matching its single
        /// XmlReader parameter.
        /// </summary>
        private delegate void createlistcontroldelegate(System.Xml.XmlReader xmlReader);
        private delegate void getmessageiddelegate(System.Xml.XmlReader xmlReader);
        private delegate void reportlisterrordelegate(System.Xml.XmlReader xmlReader);
    }
}
