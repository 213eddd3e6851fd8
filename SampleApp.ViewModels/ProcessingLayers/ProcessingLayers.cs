using System;
using System.Linq;
using System.Xml.Linq;
using SampleApp.ViewModels.Commands;
using SampleApp.ViewModels.Commands.Lib;
using SampleApp.ViewModels.XBRLWcfReportService;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace SampleApp.ViewModels.ProcessingLayers
{
    /// <summary>
    /// One step of the chain that opens or creates a report. Each step does its work on the
    /// model and then runs the next step, when there is one.
    /// </summary>
    public interface IXBRLDocumentProcessingLayer
    {
        void ProcessDocument();
    }

    public abstract class ProcessingContext : IXBRLDocumentProcessingLayer
    {
        protected readonly MainWindowViewModel model;
        private readonly IXBRLDocumentProcessingLayer next;

        protected ProcessingContext(MainWindowViewModel model, IXBRLDocumentProcessingLayer next)
        {
            this.model = model;
            this.next = next;
        }

        public void ProcessDocument()
        {
            Process();
            if (next != null)
                next.ProcessDocument();
        }

        protected abstract void Process();
    }

    /// <summary>Reads the instance file and takes its template, date and LEI code into the model.</summary>
    public class LoadXmlFileContext : ProcessingContext
    {
        private readonly string fileName;

        public LoadXmlFileContext(MainWindowViewModel model, IXBRLDocumentProcessingLayer next, string fileName)
            : base(model, next)
        {
            this.fileName = fileName;
        }

        protected override void Process()
        {
            model.Instance = XDocument.Load(fileName);
            model.TemplateName = XmlElementsUtility.GetTemplateName(model.Instance);
            model.DateValue = XmlElementsUtility.GetDate(model.Instance);
            model.InstanceLEICode = XmlElementsUtility.GetLEICode(model.Instance);
            model.ReportCode = XmlElementsUtility.GetReportCode(model.Instance);
            model.PeriodDescription = XmlElementsUtility.GetPeriodDescription(model.Instance);
            model.ReportingType = XmlElementsUtility.GetReportingType(model.Instance);
            model.ReportProgress(20);
        }
    }

    /// <summary>Reads the facts of the instance that the load context read from the file.</summary>
    public class ElementProcessingContext : ProcessingContext
    {
        public ElementProcessingContext(MainWindowViewModel model, IXBRLDocumentProcessingLayer next, string fileName)
            : base(model, next)
        {
        }

        protected override void Process()
        {
            model.Facts = XmlElementsUtility.ReadFacts(model.Instance);
            model.ReportProgress(40);
        }
    }

    /// <summary>
    /// Runs its inner context first, then gets the template's tables from the service and
    /// queues the command that builds the report's tables and fills them with the facts.
    /// </summary>
    public class SchemaProcessingContext : ProcessingContext
    {
        private readonly IXBRLDocumentProcessingLayer inner;

        public SchemaProcessingContext(MainWindowViewModel model, IXBRLDocumentProcessingLayer next, IXBRLDocumentProcessingLayer inner)
            : base(model, next)
        {
            this.inner = inner;
        }

        protected override void Process()
        {
            if (inner != null)
                inner.ProcessDocument();
            ReportTable[] tables;
            using (ReportServiceClient client = new ReportServiceClient())
                tables = client.GetReportTables(model.TemplateName);
            model.ReportProgress(80);
            model.Commands.Add(new CreateDocumentCommand(model, tables));
        }
    }

    /// <summary>Starts a new report's instance from the details in the model.</summary>
    public class RequiredElementsProcessingContext : ProcessingContext
    {
        public RequiredElementsProcessingContext(MainWindowViewModel model, IXBRLDocumentProcessingLayer next)
            : base(model, next)
        {
        }

        protected override void Process()
        {
            model.FileName = null;
            model.Instance = XmlElementsUtility.CreateInstance(model.TemplateName, model.DateValue, model.InstanceLEICode, model.ReportCode, model.PeriodDescription, model.ReportingType);
            model.Facts = XmlElementsUtility.ReadFacts(model.Instance);
            model.ReportProgress(40);
        }
    }

    /// <summary>
    /// When its flags are set, takes the date and the template that the dialogs chose into the
    /// model, so the report opens with them.
    /// </summary>
    public class ChangeTemplateProcessingContext : ProcessingContext
    {
        private readonly bool changeDate;
        private readonly bool changeTemplate;

        public ChangeTemplateProcessingContext(MainWindowViewModel model, IXBRLDocumentProcessingLayer next, bool changeDate, bool changeTemplate)
            : base(model, next)
        {
            this.changeDate = changeDate;
            this.changeTemplate = changeTemplate;
        }

        protected override void Process()
        {
            if (changeDate && model.DialogProvider.ChangedDateTime.HasValue)
                model.DateValue = model.DialogProvider.ChangedDateTime.Value.ToString("yyyy-MM-dd");
            if (changeTemplate && !string.IsNullOrEmpty(model.DialogProvider.CheangedTemplate))
                model.TemplateName = model.DialogProvider.CheangedTemplate;
        }
    }
}
