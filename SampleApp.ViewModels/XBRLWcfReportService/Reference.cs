// The service reference of the regulator's report service, written by hand in the shape a
// generated one has: the contract, the client (its endpoint comes from the config file) and
// the data contracts.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SampleApp.ViewModels.XBRLWcfReportService
{
    using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

    [ServiceContract(ConfigurationName = "XBRLWcfReportService.IReportService")]
    public interface IReportService
    {
        [OperationContract]
        ReportingFramework[] GetReportingFrameworks();

        [OperationContract]
        ReportTable[] GetReportTables(string templateName);

        /// <summary>Returns reportError elements, one for each fact that fails its metric type.</summary>
        [OperationContract]
        string ValidateReport(string report);

        /// <summary>Takes a signed report; returns the reply message with the new report's id.</summary>
        [OperationContract]
        string SendReport(string signedReport, Sender sender, string period, string reportingType);

        /// <summary>Returns reports elements for the period, template and sending dates (yyyy.MM.dd).</summary>
        [OperationContract]
        string GetReportsList(string period, string templateName, string dateStart, string dateEnd);

        [OperationContract]
        string GetReportErrors(string trnwww);

        /// <summary>Returns a reportMsgId element whose uservalue holds the report as signed.</summary>
        [OperationContract]
        string GetReport(string trnwww);
    }

    public class ReportServiceClient : ClientBase<IReportService>, IReportService
    {
        public ReportServiceClient() { }

        public ReportingFramework[] GetReportingFrameworks() { return Channel.GetReportingFrameworks(); }

        public ReportTable[] GetReportTables(string templateName) { return Channel.GetReportTables(templateName); }

        public string ValidateReport(string report) { return Channel.ValidateReport(report); }

        public string SendReport(string signedReport, Sender sender, string period, string reportingType)
        {
            return Channel.SendReport(signedReport, sender, period, reportingType);
        }

        public string GetReportsList(string period, string templateName, string dateStart, string dateEnd)
        {
            return Channel.GetReportsList(period, templateName, dateStart, dateEnd);
        }

        public string GetReportErrors(string trnwww) { return Channel.GetReportErrors(trnwww); }

        public string GetReport(string trnwww) { return Channel.GetReport(trnwww); }
    }
}

namespace SampleApp.ViewModels.XBRLWcfReportService.ReportService
{
    [DataContract]
    public class ReportingFramework
    {
        [DataMember] public string Code { get; set; }
        [DataMember] public Template[] Templates { get; set; }
        [DataMember] public Period[] Periods { get; set; }
    }

    [DataContract]
    public class Template
    {
        [DataMember] public string TemplateName { get; set; }
    }

    [DataContract]
    public class Period
    {
        [DataMember] public string PeriodDescription { get; set; }
    }

    /// <summary>
    /// One table of a template. Cells hold one cell for each row and column ordinate; an open
    /// table has one template row whose typed key names each new row, an open Z axis repeats
    /// the rows under each typed Z member.
    /// </summary>
    [DataContract]
    public class ReportTable
    {
        [DataMember] public string TableCode { get; set; }
        [DataMember] public string TableLabel { get; set; }
        [DataMember] public Ordinate[] XOrdinates { get; set; }
        [DataMember] public Ordinate[] YOrdinates { get; set; }
        [DataMember] public ReportTableCell[] Cells { get; set; }
        [DataMember] public bool IsOpenRows { get; set; }
        [DataMember] public string OpenRowDimension { get; set; }
        [DataMember] public string OpenRowLabel { get; set; }
        [DataMember] public bool IsOpenZ { get; set; }
        [DataMember] public string OpenZDimension { get; set; }
        [DataMember] public string OpenZLabel { get; set; }
    }

    [DataContract]
    public class Ordinate
    {
        [DataMember] public string OrdinateCode { get; set; }
        [DataMember] public string OrdinateLabel { get; set; }
        [DataMember] public List<Ordinate> Children { get; set; }
    }

    [DataContract]
    public partial class ReportTableCell : INotifyPropertyChanged
    {
        private string value;

        [DataMember] public string RowCode { get; set; }
        [DataMember] public string ColumnCode { get; set; }
        [DataMember]
        public string Value
        {
            get { return value; }
            set { this.value = value; RaisePropertyChanged("Value"); }
        }
        [DataMember] public string Label { get; set; }
        [DataMember] public bool IsEnabled { get; set; }
        [DataMember] public bool IsTyped { get; set; }
        [DataMember] public bool IsOpenCell { get; set; }
        [DataMember] public bool IsComboBoxCell { get; set; }
        [DataMember] public List<ComboItem> ComboBoxItems { get; set; }
        [DataMember] public Dictionary<string, ExplicitMember[]> DomainMemberList { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [DataContract]
    public class ComboItem
    {
        [DataMember] public string Text { get; set; }
        [DataMember] public string Value { get; set; }
    }

    [DataContract]
    public class ExplicitMember
    {
        [DataMember] public string Dimension { get; set; }
        [DataMember] public string MemberCode { get; set; }
        [DataMember] public bool IsMetric { get; set; }
        [DataMember] public MetricDataType MetricDataType { get; set; }
    }

    [DataContract]
    public class MetricDataType
    {
        /// <summary>m integer amount, p decimal, s text, e enumeration, b boolean.</summary>
        [DataMember] public string TypeCode { get; set; }
    }

    [DataContract]
    public class Sender
    {
        [DataMember] public string LEICode { get; set; }
        [DataMember] public string Accountant { get; set; }
        [DataMember] public string AccountantPosition { get; set; }
        [DataMember] public string ChiefName { get; set; }
        [DataMember] public string ChiefPosition { get; set; }
        [DataMember] public string ExecName { get; set; }
        [DataMember] public string ExecPosition { get; set; }
        [DataMember] public string ExecPhone { get; set; }
        [DataMember] public string ExecEmail { get; set; }
    }
}
