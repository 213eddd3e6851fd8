using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Xunit;

namespace SampleApp.Tests
{
    /// <summary>
    /// Hosts the stand-in report server in-process on the address that App.config gives the client.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly ServiceHost host;

        public ServerFixture()
        {
            ClientSection clients = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            host = ReportService.ReportServiceStub.Open(clients.Endpoints[0].Address);
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
