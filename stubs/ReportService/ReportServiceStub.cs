// Stand-in for the regulator's report server, which can't be had here. It serves the report
// service contract from its own data file (ReportData.xml): frameworks, templates, periods and
// tables; it validates a report's facts against their metric types, checks the signature of a
// sent report and keeps sent reports in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using SampleApp.ViewModels.XBRLWcfReportService;
using SampleApp.ViewModels.XBRLWcfReportService.ReportService;

namespace ReportService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class ReportServiceStub : IReportService
    {
        private class SentReport
        {
            public int Id;
            public string Template, Period, ReportDate, Signed;
            public DateTime SentAt;
            public List<XElement> Errors;
        }

        private readonly XElement data;
        private readonly List<SentReport> sent = new List<SentReport>();

        public ReportServiceStub(string dataFile)
        {
            data = XElement.Load(dataFile);
        }

        public static ServiceHost Open(Uri address)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportData.xml");
            ServiceHost host = new ServiceHost(new ReportServiceStub(file), address);
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = 10485760 };
            binding.ReaderQuotas.MaxStringContentLength = 10485760;
            host.AddServiceEndpoint(typeof(IReportService), binding, "");
            host.Open();
            return host;
        }

        public ReportingFramework[] GetReportingFrameworks()
        {
            return data.Elements("framework").Select(f => new ReportingFramework
            {
                Code = (string)f.Attribute("code"),
                Periods = f.Elements("period").Select(p => new Period { PeriodDescription = p.Value }).ToArray(),
                Templates = f.Elements("template").Select(t => new Template { TemplateName = (string)t.Attribute("name") }).ToArray()
            }).ToArray();
        }

        public ReportTable[] GetReportTables(string templateName)
        {
            XElement template = data.Descendants("template").FirstOrDefault(t => (string)t.Attribute("name") == templateName);
            if (template == null)
                throw new FaultException("Šablonas " + templateName + " nerastas");
            return template.Elements("table").Select(BuildTable).ToArray();
        }

        private static ReportTable BuildTable(XElement table)
        {
            ReportTable result = new ReportTable
            {
                TableCode = (string)table.Attribute("code"),
                TableLabel = (string)table.Attribute("label"),
                OpenRowDimension = (string)table.Attribute("openRowDimension"),
                OpenRowLabel = (string)table.Attribute("openRowLabel"),
                OpenZDimension = (string)table.Attribute("openZDimension"),
                OpenZLabel = (string)table.Attribute("openZLabel"),
                XOrdinates = table.Elements("x").Select(ToOrdinate).ToArray(),
                YOrdinates = table.Elements("y").Select(ToOrdinate).ToArray()
            };
            result.IsOpenRows = result.OpenRowDimension != null;
            result.IsOpenZ = result.OpenZDimension != null;
            // An open table has no row ordinates: its one row is the template of the rows to add.
            IEnumerable<XElement> rows = result.IsOpenRows ? new[] { new XElement("y", new XAttribute("code", "")) } : table.Elements("y");
            List<ReportTableCell> cells = new List<ReportTableCell>();
            foreach (XElement y in rows)
                foreach (XElement x in table.Elements("x"))
                    cells.Add(BuildCell(result, y, x));
            result.Cells = cells.ToArray();
            return result;
        }

        private static Ordinate ToOrdinate(XElement o)
        {
            return new Ordinate
            {
                OrdinateCode = (string)o.Attribute("code"),
                OrdinateLabel = o.Attribute("code").Value + ";" + (string)o.Attribute("label"),
                Children = new List<Ordinate>()
            };
        }

        private static ReportTableCell BuildCell(ReportTable table, XElement y, XElement x)
        {
            string type = (string)x.Attribute("type");
            string[] shaded = ((string)y.Attribute("shaded") ?? "").Split(' ');
            Dictionary<string, ExplicitMember[]> members = new Dictionary<string, ExplicitMember[]>();
            members["met"] = new[] { new ExplicitMember { Dimension = "met", MemberCode = (string)x.Attribute("metric"),
                IsMetric = true, MetricDataType = new MetricDataType { TypeCode = type } } };
            string member = (string)y.Attribute("member");
            if (member != null)
            {
                string[] parts = member.Split(':');
                members[parts[0]] = new[] { new ExplicitMember { Dimension = parts[0], MemberCode = parts[1] } };
            }
            return new ReportTableCell
            {
                RowCode = (string)y.Attribute("code"),
                ColumnCode = (string)x.Attribute("code"),
                Label = table.TableCode + ";" + (string)x.Attribute("label"),
                IsEnabled = !shaded.Contains((string)x.Attribute("code")),
                IsOpenCell = table.IsOpenRows,
                IsComboBoxCell = type == "e" || type == "b",
                ComboBoxItems = Options(x).Select(o => new ComboItem { Value = o.Key, Text = o.Value }).ToList(),
                DomainMemberList = members
            };
        }

        private static Dictionary<string, string> Options(XElement x)
        {
            if ((string)x.Attribute("type") == "b")
                return new Dictionary<string, string> { { "true", "Taip" }, { "false", "Ne" } };
            return x.Elements("option").ToDictionary(o => (string)o.Attribute("value"), o => o.Value);
        }

        public string ValidateReport(string report)
        {
            return new XElement("errors", Validate(XElement.Parse(report))).ToString();
        }

        /// <summary>One reportError for each fact whose value its metric's type does not take.</summary>
        private List<XElement> Validate(XElement report)
        {
            List<XElement> errors = new List<XElement>();
            foreach (XElement fact in report.Elements().Where(e => e.Attribute("contextRef") != null))
            {
                string metric = fact.Name.LocalName;
                XElement x = data.Descendants("x").FirstOrDefault(e => (string)e.Attribute("metric") == metric);
                string message = null;
                if (x == null)
                    message = "Rodiklis " + metric + " nežinomas";
                else if (!IsOfType((string)x.Attribute("type"), fact.Value, x))
                    message = "Rodiklio " + metric + " reikšmė '" + fact.Value + "' netinka tipui " + (string)x.Attribute("type");
                if (message != null)
                    errors.Add(new XElement("reportError", new XAttribute("metric", metric),
                        new XAttribute("context", (string)fact.Attribute("contextRef")), new XAttribute("message", message)));
            }
            return errors;
        }

        private static bool IsOfType(string type, string value, XElement x)
        {
            long l;
            decimal d;
            switch (type)
            {
                case "m": return long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l);
                case "p": return decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out d);
                case "e":
                case "b": return Options(x).ContainsKey(value);
                default: return value.Length > 0;
            }
        }

        public string SendReport(string signedReport, Sender sender, string period, string reportingType)
        {
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(signedReport);
            XmlElement signature = (XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Item(0);
            SignedXml signedXml = new SignedXml(document);
            if (signature == null)
                throw new FaultException("Ataskaita nepasirašyta");
            signedXml.LoadXml(signature);
            if (!signedXml.CheckSignature())
                throw new FaultException("Ataskaitos parašas netinkamas");
            XElement report = XElement.Parse(signedReport);
            XNamespace xbrli = "http://www.xbrl.org/2003/instance";
            XNamespace xlink = "http://www.w3.org/1999/xlink";
            SentReport sentReport = new SentReport
            {
                Id = sent.Count + 1,
                Template = Path.GetFileNameWithoutExtension((string)report.Descendants().First(e => e.Name.LocalName == "schemaRef").Attribute(xlink + "href")),
                Period = period,
                ReportDate = (string)report.Descendants(xbrli + "instant").FirstOrDefault(),
                Signed = signedReport,
                SentAt = DateTime.Now,
                Errors = Validate(report)
            };
            sent.Add(sentReport);
            return "Ataskaita gauta, numeris " + sentReport.Id + (sentReport.Errors.Count == 0 ? ", patvirtinta" : ", rasta klaidų: " + sentReport.Errors.Count);
        }

        public string GetReportsList(string period, string templateName, string dateStart, string dateEnd)
        {
            DateTime start = DateTime.ParseExact(dateStart, "yyyy.MM.dd", CultureInfo.InvariantCulture);
            DateTime end = DateTime.ParseExact(dateEnd, "yyyy.MM.dd", CultureInfo.InvariantCulture).AddDays(1);
            return new XElement("reportsList", sent
                .Where(r => r.Period == period && r.Template == templateName && r.SentAt >= start && r.SentAt < end)
                .Select(r => new XElement("reports",
                    new XAttribute("repCode", r.Template),
                    new XAttribute("ataskData", r.ReportDate ?? ""),
                    new XAttribute("busena", r.Errors.Count == 0 ? "Patvirtinta" : "Rasta klaidų"),
                    new XAttribute("patvirtinta", r.Errors.Count == 0 ? "T" : "F"),
                    new XAttribute("trnwww", r.Id),
                    new XAttribute("yra_perspejimu", "N")))).ToString();
        }

        private SentReport Find(string trnwww)
        {
            SentReport report = sent.FirstOrDefault(r => r.Id.ToString() == trnwww);
            if (report == null)
                throw new FaultException("Ataskaita " + trnwww + " nerasta");
            return report;
        }

        public string GetReportErrors(string trnwww)
        {
            return new XElement("errors", Find(trnwww).Errors).ToString();
        }

        public string GetReport(string trnwww)
        {
            return new XElement("report", new XElement("reportMsgId", new XAttribute("uservalue", Find(trnwww).Signed))).ToString();
        }
    }
}
