// Starts the stand-in report server (see ReportServiceStub) on the address the program's
// App.config names, or on the address given as the first argument.
using System;
using System.ServiceModel;

namespace ReportService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Uri address = new Uri(args.Length > 0 ? args[0] : "http://localhost:8733/ReportService");
            using (ServiceHost host = ReportServiceStub.Open(address))
            {
                Console.WriteLine("Report service listens on " + address);
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
