using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using SampleApp.ViewModels.XBRLWcfReportService;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;
using XBRLReportApp.Application;

namespace SampleApp.ViewModels
{
    /// <summary>
    /// The lists the new-report and report-state views choose from.
    /// </summary>
    public interface IReportViewModels
    {
        /// <summary>The frameworks, each with its templates and periods.</summary>
        List<ReportingFramework> ReportingFrameworks { get; }

        List<string> ReportingTypes { get; }
    }

    /// <summary>
    /// Reads the frameworks from the report service, and asks it in the background for sent
    /// reports, their errors and a report back; each reply goes to the main view model's events.
    /// </summary>
    public class ReportStateViewModel : IReportViewModels
    {
        public ReportStateViewModel()
        {
            ReportingTypes = new List<string> { "Individuali", "Konsoliduota" };
            try
            {
                using (ReportServiceClient client = new ReportServiceClient())
                    ReportingFrameworks = client.GetReportingFrameworks().ToList();
            }
            catch (Exception ex)
            {
                ExceptionLogging.LogFileWrite(ex.Message);
                ReportingFrameworks = new List<ReportingFramework>();
            }
        }

        public List<ReportingFramework> ReportingFrameworks { get; private set; }
        public List<string> ReportingTypes { get; private set; }

        public event EventHandler TaskStarting = delegate { };
        public event ProgressChangedEventHandler ProgressChanged = delegate { };
        public event RunWorkerCompletedEventHandler TaskCompleted = delegate { };

        /// <summary>Lists the reports sent for the period and template between the dates (yyyy.MM.dd).</summary>
        public void LoadReportsInformation(string period, string templateName, string dateStart, string dateEnd, MainWindowViewModel mainViewModel)
        {
            Run(client => client.GetReportsList(period, templateName, dateStart, dateEnd), mainViewModel.OnSendingReportsList);
        }

        public void ShowErrorReports(string trnwww, MainWindowViewModel mainViewModel)
        {
            Run(client => client.GetReportErrors(trnwww), mainViewModel.OnSendingReportError);
        }

        public void GetReport(string trnwww, MainWindowViewModel mainViewModel)
        {
            Run(client => client.GetReport(trnwww), mainViewModel.OnReceiveReport);
        }

        private void Run(Func<ReportServiceClient, string> call, Action<XmlReader> handReply)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (s, e) =>
            {
                using (ReportServiceClient client = new ReportServiceClient())
                    e.Result = call(client);
                worker.ReportProgress(100);
            };
            worker.ProgressChanged += (s, e) => ProgressChanged(this, e);
            worker.RunWorkerCompleted += (s, e) =>
            {
                TaskCompleted(this, e);
                if (e.Error != null)
                    ExceptionLogging.LogFileWrite(e.Error.Message);
                else
                    handReply(XmlReader.Create(new StringReader((string)e.Result)));
            };
            TaskStarting(this, EventArgs.Empty);
            worker.RunWorkerAsync();
        }
    }
}
