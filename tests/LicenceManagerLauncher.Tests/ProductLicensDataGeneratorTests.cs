/*
 * Checks the XML that the licence-information job writes to a temporary file, given the
 * certificates installed on the static reader. Each test installs certificates, then runs
 * GenerateLicenseData with "-getLicenseInformation:" plus the file path and its own arguments. It
 * loads the file and compares the root element's OuterXml with the expected text. The constructor
 * clears the installed certificates and Dispose deletes the file, so no state passes from one test
 * to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Cyvevia.Utils.Licence.LicenceManagerLauncher;
using MithrandirCertificateReader;
using Xunit;


namespace Cyvevia.Utils.Licence.LicenceManagerLauncher.Tests
{
    /// <summary>
    /// Runs the "-getLicenseInformation" job as OnStartup does. The installed certificates are static, so
    /// all tests stay in this one class, which xunit runs one test at a time.
    /// </summary>
    public class ProductLicensDataGeneratorTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary file, which Path.GetTempFileName creates empty
        /// and Dispose deletes.
        /// </summary>
        private string file = Path.GetTempFileName();

        public ProductLicensDataGeneratorTests()
        {
            // With no arguments this installs an empty array, so certificates from an earlier test
            // cannot affect this one.
            MithrandirCertificateReader.MithrandirCertificateReader.InstallCertificates();
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Module entries use fixed values (2027-03-01, 2 users, 20 cases) that differ from the
        /// product's (5 users, 50 cases), so an assert can tell which entry supplied each value.
        /// </summary>
        private static Certificate certificate(string productNumber, string expiryDate, params string[] moduleNumbers)
        {
            Certificate c = new Certificate { ProductNumber = productNumber, CustomerNumber = "C-" + productNumber, UserEmail = "anna@example.com", UserFirstName = "Anna", UserLastName = "Berg" };
            c.Entries.Add(new LicenceEntry { Code = productNumber, Name = "Product " + productNumber, ExpiryDate = expiryDate, MaxUserCount = 5, MaxCasesCount = 50 });
            foreach(string moduleNumber in moduleNumbers)
            {
                c.Entries.Add(new LicenceEntry { Code = moduleNumber, Name = "Module " + moduleNumber, ExpiryDate = "2027-03-01", MaxUserCount = 2, MaxCasesCount = 20 });
            }
            return c;
        }

        private XmlElement generate(params string[] args)
        {
            // The output-path argument always comes first and the test's arguments follow it; the
            // file is read only after the call has returned true.
            Assert.True(new ProductLicensDataGenerator(new[] { "-getLicenseInformation:" + file }.Concat(args).ToArray()).GenerateLicenseData());
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void CommaLayoutReportsTheProductAndTheModulesItsCertificateHolds(int furtherArguments)
        {
            MithrandirCertificateReader.MithrandirCertificateReader.InstallCertificates(certificate("P1", "2027-06-30", "M1"), certificate("P9", "2028-01-01", "M2"));

            // Take(1) passes only "P1,M1,M2" and Take(2) adds "extra"; both must give the same
            // XML, so a trailing argument does not change the output. The expected XML lists M1
            // but not M2, although M2 is installed under P9's certificate.
            XmlElement root = generate(new[] { "P1,M1,M2", "extra" }.Take(furtherArguments).ToArray());

            Assert.Equal("<productLicenseData activated=\"True\" customerNumber=\"C-P1\" userEmail=\"anna@example.com\" userFirstName=\"Anna\" userLastName=\"Berg\">"
                + "<application applicationName=\"Product P1\" experiationDate=\"2027-06-30\" maxUserCount=\"5\" maxCasesCount=\"50\"><modules>"
                + "<module moduleCode=\"M1\" moduleName=\"Module M1\" experiationDate=\"2027-03-01\" maxUserCount=\"2\" maxCasesCount=\"20\" />"
                + "</modules></application></productLicenseData>", root.OuterXml);
        }

        [Fact]
        public void SeveralActivatedProductsReportTheLatestExpiryAndCountsOfOne()
        {
            MithrandirCertificateReader.MithrandirCertificateReader.InstallCertificates(certificate("P1", "2027-12-31"), certificate("P2", "2028-02-01"), certificate("P3", "2027-06-01"));

            XmlElement root = generate("P1", "-productNumbers:P1,P2,P3,P4", "-moduleNumbers:M1");

            // Expected: 2028-02-01, the latest of the three installed expiry dates (from P2), an
            // empty name, counts of 1 and no modules; P4 has no certificate at all.
            Assert.Equal("<application applicationName=\"\" experiationDate=\"2028-02-01\" maxUserCount=\"1\" maxCasesCount=\"1\"><modules /></application>", root.SelectSingleNode("application").OuterXml);
        }

        [Fact]
        public void NothingInstalledWritesOnlyNotActivated()
        {
            XmlElement root = generate("P1,M1");

            // With no certificate installed, the root carries only activated="False" and has no
            // other attributes or child elements.
            Assert.Equal("<productLicenseData activated=\"False\" />", root.OuterXml);
        }

        [Fact]
        public void MissingProductArgumentThrows()
        {
            // The constructor alone throws when no product argument follows the path argument.
            Assert.Throws<IndexOutOfRangeException>(() => new ProductLicensDataGenerator(new[] { "-getLicenseInformation:" + file }));
        }
    }
}
