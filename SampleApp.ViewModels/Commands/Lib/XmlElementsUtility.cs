/*
 * Converts between the grid's facts and XBRL instance XML, in both directions. CreateInstance
 * writes the root with its namespace declarations, the report attributes, the schemaRef and the
 * base context c0. AddFacts then reads the entity and date back from that first context and
 * appends contexts, units and fact elements. ReadFacts and the Get methods read an instance the
 * same way. Member sets travel as sorted dimension-to-member maps in which a TypedPrefix key marks
 * a typed dimension, so CreateContext and ReadFacts mirror each other and a fact keeps its members
 * across a save and reopen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SampleApp.ViewModels.Commands.Lib
{
    /// <summary>
    /// One fact of an instance: its metric, value and the members of its context.
    /// </summary>
    public class Fact
    {
        /// <summary>
        /// Local name of the fact element; AddFacts writes it in the Met namespace and ReadFacts
        /// reads it back from the element name.
        /// </summary>
        public string Metric { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Sorted by dimension, so the same members in any insertion order give the same context
        /// key in AddFacts.
        /// </summary>
        public SortedDictionary<string, string> Members { get; set; }
    }

    /// <summary>
    /// Writes and reads XBRL 2.1 instances: a schemaRef naming the template, one context for
    /// each set of members (entity = LEI code, instant = report date, scenario = explicit and
    /// typed members), units for amounts and decimals, and one fact for each filled cell.
    /// </summary>
    public class XmlElementsUtility
    {
        public static readonly XNamespace Xbrli = "http://www.xbrl.org/2003/instance";
        public static readonly XNamespace Link = "http://www.xbrl.org/2003/linkbase";
        public static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";
        public static readonly XNamespace Xbrldi = "http://xbrl.org/2006/xbrldi";
        public static readonly XNamespace Iso4217 = "http://www.xbrl.org/2003/iso4217";
        public static readonly XNamespace Met = "http://example.com/xbrl/dict/met";
        public static readonly XNamespace Dim = "http://example.com/xbrl/dict/dim";
        public static readonly XNamespace Dom = "http://example.com/xbrl/dict/dom";
        /// <summary>The program's own attributes on the root: framework, period and reporting type.</summary>
        public static readonly XNamespace Rep = "http://example.com/xbrl/report";
        public const string LEIScheme = "http://standards.iso.org/iso/17442";
        /// <summary>Marks a typed member in a fact's member set.</summary>
        public const string TypedPrefix = "typ:";

        /// <summary>
        /// An instance with no facts and the base context c0 of the entity and date; the report's
        /// framework code, period description and reporting type stand on its root.
        /// </summary>
        public static XDocument CreateInstance(string templateName, string date, string leiCode, string reportCode, string periodDescription, string reportingType)
        {
            // Each xmlns attribute fixes the prefix used for its namespace; the dim: and dom:
            // prefixes that CreateContext writes as plain text depend on these declarations.
            XElement root = new XElement(Xbrli + "xbrl",
                new XAttribute(XNamespace.Xmlns + "xbrli", Xbrli.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "link", Link.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xlink", XLink.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xbrldi", Xbrldi.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "iso4217", Iso4217.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "met", Met.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "dim", Dim.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "dom", Dom.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "rep", Rep.NamespaceName),
                ReportAttribute("framework", reportCode), ReportAttribute("period", periodDescription), ReportAttribute("reportingType", reportingType),
                new XElement(Link + "schemaRef", new XAttribute(XLink + "type", "simple"), new XAttribute(XLink + "href", templateName + ".xsd")));
            // c0 carries no scenario, and AddFacts reads the entity and date from it, so it must
            // stay the root's first context.
            root.Add(CreateContext("c0", leiCode, date, new SortedDictionary<string, string>()));
            return new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        }

        private static XAttribute ReportAttribute(string name, string value)
        {
            // A null value yields null, which LINQ to XML skips as content, so the attribute is
            // left off rather than written empty.
            return value == null ? null : new XAttribute(Rep + name, value);
        }

        private static XElement CreateContext(string id, string leiCode, string date, SortedDictionary<string, string> members)
        {
            XElement context = new XElement(Xbrli + "context", new XAttribute("id", id),
                new XElement(Xbrli + "entity", new XElement(Xbrli + "identifier", new XAttribute("scheme", LEIScheme), leiCode)),
                new XElement(Xbrli + "period", new XElement(Xbrli + "instant", date)));
            // Example: key "typ:X" with value 5 becomes a typedMember with dimension "dim:X"
            // holding a dom:key element with 5, while key "X" with value "Y" becomes an
            // explicitMember with dimension "dim:X" and text "dom:Y". An empty set gets no
            // scenario element.
            if (members.Count > 0)
                context.Add(new XElement(Xbrli + "scenario", members.Select(m => m.Key.StartsWith(TypedPrefix)
                    ? new XElement(Xbrldi + "typedMember", new XAttribute("dimension", "dim:" + m.Key.Substring(TypedPrefix.Length)), new XElement(Dom + "key", m.Value))
                    : new XElement(Xbrldi + "explicitMember", new XAttribute("dimension", "dim:" + m.Key), "dom:" + m.Value))));
            return context;
        }

        /// <summary>
        /// Adds the facts to an instance made by CreateInstance: a context for each distinct set
        /// of members, amounts (m) in EUR and decimals (p) as pure numbers.
        /// </summary>
        public static void AddFacts(XDocument instance, IEnumerable<Fact> facts, IDictionary<string, string> metricTypes)
        {
            XElement root = instance.Root;
            XElement baseContext = root.Element(Xbrli + "context");
            // Entity and date come from the first context, which CreateInstance made c0; every
            // context added below repeats them.
            string leiCode = baseContext.Descendants(Xbrli + "identifier").First().Value;
            string date = baseContext.Descendants(Xbrli + "instant").First().Value;
            Dictionary<string, string> contexts = new Dictionary<string, string>();
            // Fact elements are only collected in the loop and appended at the end, so all
            // contexts and units come before the facts in the root.
            List<XElement> factElements = new List<XElement>();
            bool euro = false, pure = false;
            foreach (Fact fact in facts)
            {
                // The key joins the sorted members, e.g. "a=1|b=2", so facts with equal member
                // sets share one context.
                string key = string.Join("|", fact.Members.Select(m => m.Key + "=" + m.Value));
                string contextId;
                if (!contexts.TryGetValue(key, out contextId))
                {
                    // Count is read before the add, so the first new set gets c1 and the second
                    // c2, and none clashes with c0.
                    contextId = "c" + (contexts.Count + 1);
                    contexts.Add(key, contextId);
                    root.Add(CreateContext(contextId, leiCode, date, fact.Members));
                }
                XElement element = new XElement(Met + fact.Metric, new XAttribute("contextRef", contextId), fact.Value);
                string type;
                // A metric missing from metricTypes leaves type null, so its fact is written with
                // neither unitRef nor decimals.
                metricTypes.TryGetValue(fact.Metric, out type);
                // Code m gives unit EUR with decimals 0 and code p gives unit pure with decimals
                // 4; any other code writes the fact without a unit.
                if (type == "m")
                {
                    element.Add(new XAttribute("unitRef", "EUR"), new XAttribute("decimals", "0"));
                    euro = true;
                }
                else if (type == "p")
                {
                    element.Add(new XAttribute("unitRef", "pure"), new XAttribute("decimals", "4"));
                    pure = true;
                }
                factElements.Add(element);
            }
            if (euro)
                root.Add(new XElement(Xbrli + "unit", new XAttribute("id", "EUR"), new XElement(Xbrli + "measure", "iso4217:EUR")));
            if (pure)
                root.Add(new XElement(Xbrli + "unit", new XAttribute("id", "pure"), new XElement(Xbrli + "measure", "xbrli:pure")));
            root.Add(factElements);
        }

        /// <summary>The template that the instance's schemaRef names.</summary>
        public static string GetTemplateName(XDocument instance)
        {
            XElement schemaRef = instance.Root.Element(Link + "schemaRef");
            // A root that is not xbrli:xbrl, or one with no direct schemaRef child, throws
            // FormatException before the href is read.
            if (instance.Root.Name != Xbrli + "xbrl" || schemaRef == null)
                throw new FormatException("Failas nėra XBRL ataskaita");
            string href = (string)schemaRef.Attribute(XLink + "href");
            // Example: href "T1.xsd" gives "T1"; an href without that suffix is returned
            // unchanged.
            return href.EndsWith(".xsd") ? href.Substring(0, href.Length - 4) : href;
        }

        public static string GetDate(XDocument instance)
        {
            return instance.Root.Descendants(Xbrli + "instant").First().Value;
        }

        public static string GetLEICode(XDocument instance)
        {
            return instance.Root.Descendants(Xbrli + "identifier").First().Value;
        }

        public static string GetReportCode(XDocument instance)
        {
            // These rep: values are null when the attribute is absent, since the string cast of a
            // missing attribute yields null.
            return (string)instance.Root.Attribute(Rep + "framework");
        }

        public static string GetPeriodDescription(XDocument instance)
        {
            return (string)instance.Root.Attribute(Rep + "period");
        }

        public static string GetReportingType(XDocument instance)
        {
            return (string)instance.Root.Attribute(Rep + "reportingType");
        }

        /// <summary>Every fact of the instance with the members of its context.</summary>
        public static List<Fact> ReadFacts(XDocument instance)
        {
            // Context ids become dictionary keys, so an instance with two contexts of the same id
            // throws here.
            Dictionary<string, XElement> contexts = instance.Root.Elements(Xbrli + "context").ToDictionary(c => (string)c.Attribute("id"));
            // A fact is any direct child of the root with a contextRef attribute; schemaRef,
            // contexts and units have none.
            return instance.Root.Elements().Where(e => e.Attribute("contextRef") != null).Select(e =>
            {
                SortedDictionary<string, string> members = new SortedDictionary<string, string>();
                foreach (XElement member in contexts[(string)e.Attribute("contextRef")].Descendants(Xbrldi + "explicitMember"))
                    members[LocalName((string)member.Attribute("dimension"))] = LocalName(member.Value);
                foreach (XElement member in contexts[(string)e.Attribute("contextRef")].Descendants(Xbrldi + "typedMember"))
                    members[TypedPrefix + LocalName((string)member.Attribute("dimension"))] = member.Elements().First().Value;
                return new Fact { Metric = e.Name.LocalName, Value = e.Value, Members = members };
            }).ToList();
        }

        private static string LocalName(string qname)
        {
            // Example: "dom:Y " gives "Y"; with no colon, IndexOf returns -1, so "Y" is kept
            // whole.
            return qname.Substring(qname.IndexOf(':') + 1).Trim();
        }

        /// <summary>
        /// The report element of a signed document: its root without the signature.
        /// </summary>
        public XElement GetReportFromSignedDocument(string signedDocument)
        {
            XElement report = XElement.Parse(signedDocument);
            // Only XML-DSig Signature elements that are direct children of the root are removed,
            // which is where SignDocumentClass.Sign appends the signature.
            report.Elements(XNamespace.Get("http://www.w3.org/2000/09/xmldsig#") + "Signature").Remove();
            return report;
        }
    }
}
