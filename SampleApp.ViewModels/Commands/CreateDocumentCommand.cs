/*
 * Turns the facts gathered on the main model into a new report view model. The given tables shape
 * its grid and the model's details label it. The finished document is left in NewDocument, which
 * NewFile then shows.
 */
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace SampleApp.ViewModels.Commands
{
    /// <summary>
    /// Builds the report's tables with the model's details and facts; NewFile then shows it.
    /// </summary>
    public class CreateDocumentCommand : ICommand
    {
        private readonly MainWindowViewModel model;
        private readonly ReportTable[] tables;

        public CreateDocumentCommand(MainWindowViewModel model, ReportTable[] tables)
        {
            this.model = model;
            this.tables = tables;
        }

        public void Execute()
        {
            DataGridDocumentViewModel document = new DataGridDocumentViewModel(model.DialogProvider, tables)
            {
                ReportCode = model.ReportCode,
                TemplateName = model.TemplateName,
                PeriodDescription = model.PeriodDescription,
                DateValue = model.DateValue,
                LEICode = model.InstanceLEICode,
                ReportingType = model.ReportingType
            };
            // Facts whose metric and members match no cell of these tables are dropped here.
            document.Fill(model.Facts);
            model.ReportProgress(100);
            model.NewDocument = document;
        }
    }
}
