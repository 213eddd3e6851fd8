/*
 * Tests for validation, sending and report-state queries against the hosted service. Report builds
 * a COREP C_01.00 report whose second cell decides validity: "12,5" is rejected and "12.5000"
 * passes. Send fills the sender details and reads the report id from the last message shown. Reply
 * subscribes to one of the model's reply events, starts a request and blocks until the handler has
 * parsed the reply.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SampleApp.ViewModels;
using SampleApp.ViewModels.Commands.Lib;
using XBRLReportApp.Application;
using Xunit;

namespace SampleApp.Tests
{
    [Collection("server")]
    public class SendReportTests
    {
        private static MainWindowViewModel Report(TestDialogs dialogs, string decimalValue)
        {
            MainWindowViewModel model = dialogs.NewReport("COREP", "C_01.00");
            OpenSaveTests.Edit(model.ActiveDocument.CurrentTable.Rows[0], 1, "1500");
            OpenSaveTests.Edit(model.ActiveDocument.CurrentTable.Rows[0], 2, decimalValue);
            return model;
        }

        private static SenderViewModel Sender()
        {
            // These nine properties are the ones that the empty-sender test expects to be missing.
            return new SenderViewModel { LEICode = "529900T8BM49AURSDO55", Accountant = "Ona Onaitė", AccountantPosition = "Buhalterė",
                ChiefName = "Jonas Jonaitis", ChiefPosition = "Vadovas", ExecName = "Petras Petraitis", ExecPosition = "Analitikas",
                ExecPhone = "+370 600 00000", ExecEmail = "petras@bankas.lt" };
        }

        /// <summary>Sends the report as MainWindow does after SenderView's OK; returns the report's id.</summary>
        private static string Send(MainWindowViewModel model, TestDialogs dialogs)
        {
            model.SenderViewModel = Sender();
            model.InstanceLEICode = model.SenderViewModel.LEICode;
            model.SendReport();
            // Takes the fourth space-separated word of the last message and drops a trailing
            // comma; a fourth word "123," would give "123".
            return dialogs.Messages.Last().Split(' ')[3].TrimEnd(',');
        }

        /// <summary>Runs a report-state request and waits for the reply that the event hands on.</summary>
        private static XDocument Reply(MainWindowViewModel model, Action<SendingReportErrorHandler> subscribe, Action request)
        {
            XDocument reply = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The handler is attached before the request starts, so a fast reply is not lost.
            subscribe((source, reader) => { reply = XDocument.Load(reader); done.Set(); });
            request();
            // The test fails if no reply comes within 20 seconds.
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            return reply;
        }

        [Fact]
        public void ValidationShowsTheErrorsOfABadDecimalAndNoneForAGoodOne()
        {
            TestDialogs dialogs = new TestDialogs();

            // The invalid report runs first, so the single error and the single message belong one
            // to each run.
            Report(dialogs, "12,5").ValidateReport();
            Report(dialogs, "12.5000").ValidateReport();

            Assert.Contains("pi12", Assert.Single(dialogs.Errors));
            Assert.Equal("Ataskaitoje klaidų nerasta.", Assert.Single(dialogs.Messages));
        }

        [Fact]
        public void SentReportsAreListedByStateWithTheirErrorsAndComeBackAsSent()
        {
            TestDialogs dialogs = new TestDialogs();
            MainWindowViewModel valid = Report(dialogs, "12.5000");
            string validId = Send(valid, dialogs);
            string invalidId = Send(Report(dialogs, "12,5"), dialogs);
            ReportStateViewModel reportState = new ReportStateViewModel();
            // Used as both ends of the date range, so the list covers reports sent today,
            // including the two sent above.
            string today = DateTime.Now.ToString("yyyy.MM.dd");

            XDocument list = Reply(valid, h => valid.SendingReportsListEvent += new SendingReportsListEventHandler(h),
                () => reportState.LoadReportsInformation("2026 Q1", "C_01.00", today, today, valid));
            XElement[] reports = list.Descendants("reports").ToArray();
            // Each report is found by its trnwww id. The valid one is marked "T" and the invalid
            // one "F".
            Assert.Equal("T", (string)reports.Single(r => (string)r.Attribute("trnwww") == validId).Attribute("patvirtinta"));
            Assert.Equal("F", (string)reports.Single(r => (string)r.Attribute("trnwww") == invalidId).Attribute("patvirtinta"));
            // Checks the names and order of the attributes on the first listed report.
            Assert.Equal(new[] { "repCode", "ataskData", "busena", "patvirtinta", "trnwww", "yra_perspejimu" },
                reports[0].Attributes().Select(a => a.Name.LocalName));

            XDocument errors = Reply(valid, h => valid.SendingReportErrorEvent += h, () => reportState.ShowErrorReports(invalidId, valid));
            // The third attribute of the single reportError carries the error text, which names
            // pi12.
            Assert.Contains("pi12", Assert.Single(errors.Descendants("reportError")).Attributes().ElementAt(2).Value);

            XDocument received = Reply(valid, h => valid.ReceiveReportEvent += h, () => reportState.GetReport(validId, valid));
            // The returned report is unwrapped from its signed document and must equal the sent
            // instance's root node for node.
            XElement report = new XmlElementsUtility().GetReportFromSignedDocument((string)received.Descendants("reportMsgId").Single().Attribute("uservalue"));
            Assert.True(XNode.DeepEquals(valid.ActiveDocument.ToInstance().Root, report));
        }

        [Fact]
        public void SenderDetailsAreRequiredAndTheEmailMustHaveItsForm()
        {
            SenderViewModel sender = new SenderViewModel();
            sender.ValidateData();
            // An empty sender has all nine fields in error.
            Assert.Equal(9, sender.ErrorCounter.Count);

            sender = Sender();
            sender.ExecEmail = "petras.bankas.lt";
            sender.ValidateData();
            // With every field filled and an email missing its @, only ExecEmail remains in error.
            Assert.Equal(new[] { "ExecEmail" }, sender.ErrorCounter);
        }

        [Fact]
        public void ARequestThatFailsEndsTheTaskAndHandsNoReplyOn()
        {
            TestDialogs dialogs = new TestDialogs();
            MainWindowViewModel model = new MainWindowViewModel(dialogs);
            ReportStateViewModel reportState = new ReportStateViewModel();
            bool replied = false;
            model.ReceiveReportEvent += (source, reader) => replied = true;
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // TaskCompleted fires on failure as well, with the error in e.Error.
            reportState.TaskCompleted += (s, e) => { error = e.Error; done.Set(); };

            // The id "999999" was not returned by any send in this test.
            reportState.GetReport("999999", model);

            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            Assert.Contains("999999", error.Message);
            Assert.False(replied);
        }

        [Fact]
        public void WithoutTheCertificateCheckXSignFailsAndNothingIsSent()
        {
            TestDialogs dialogs = new TestDialogs();
            MainWindowViewModel model = Report(dialogs, "12.5000");
            string certificate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signer.pfx");
            Assert.True(SignDocumentClass.CheckXSign());
            // Moving signer.pfx away makes CheckXSign false. The finally block restores the file
            // for later tests in the collection.
            File.Move(certificate, certificate + ".away");
            try
            {
                Assert.False(SignDocumentClass.CheckXSign());
                model.SenderViewModel = Sender();
                model.SendReport();
                // Sending without a signature shows one error and no success message.
                Assert.Single(dialogs.Errors);
                Assert.Empty(dialogs.Messages);
            }
            finally
            {
                File.Move(certificate + ".away", certificate);
            }
        }
    }
}
