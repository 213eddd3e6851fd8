using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace XBRLReportApp.Application
{
    /// <summary>
    /// Signs reports with the user's certificate, which the settings SigningCertificate (a PFX
    /// file, relative to the program's folder) and SigningCertificatePassword name.
    /// </summary>
    public static class SignDocumentClass
    {
        private static X509Certificate2 LoadCertificate()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SigningCertificate"] ?? "");
            return new X509Certificate2(path, ConfigurationManager.AppSettings["SigningCertificatePassword"], X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// True when the signing certificate loads with its private key.
        /// </summary>
        public static bool CheckXSign()
        {
            try
            {
                return LoadCertificate().HasPrivateKey;
            }
            catch (Exception ex)
            {
                ExceptionLogging.LogFileWrite(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the report with an enveloped XML signature appended to its root.
        /// </summary>
        public static string Sign(string report)
        {
            X509Certificate2 certificate = LoadCertificate();
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(report);
            SignedXml signedXml = new SignedXml(document) { SigningKey = certificate.PrivateKey };
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document.OuterXml;
        }
    }
}
