/*
 * Checks that ReportStateViewModel lists the frameworks, their templates and their periods as
 * served, comparing each list, in order, with ReportData.xml in the test directory.
 */
using System.Linq;
using System.Xml.Linq;
using SampleApp.ViewModels;
using Xunit;

namespace SampleApp.Tests
{
    [Collection("server")]
    public class ReportStateViewModelTests
    {
        [Fact]
        public void ListsTheFrameworksTemplatesAndPeriodsOfTheServer()
        {
            XElement data = XElement.Load("ReportData.xml");

            IReportViewModels lists = new ReportStateViewModel();

            Assert.Equal(data.Elements("framework").Select(f => (string)f.Attribute("code")), lists.ReportingFrameworks.Select(f => f.Code));
            foreach (XElement framework in data.Elements("framework"))
            {
                var listed = lists.ReportingFrameworks.Single(f => f.Code == (string)framework.Attribute("code"));
                // The templates are compared by name and the periods by their text, within the
                // framework that has the same code.
                Assert.Equal(framework.Elements("template").Select(t => (string)t.Attribute("name")), listed.Templates.Select(t => t.TemplateName));
                Assert.Equal(framework.Elements("period").Select(p => p.Value), listed.Periods.Select(p => p.PeriodDescription));
            }
        }
    }
}
