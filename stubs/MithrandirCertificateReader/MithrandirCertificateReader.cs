// Stand-in for the maker's licence-certificate reader, which cannot be had here. It keeps the licence
// check in force: it reads no certificate from any file, registry, setting or environment variable, so
// no product is activated unless a test installs certificates through InstallCertificates.
using System.Collections.Generic;
using System.Linq;


namespace MithrandirCertificateReader
{
    /// <summary>
    /// Reads the activation data of the licence certificates of some products.
    /// </summary>
    public interface IMithrandirCertificateReader
    {
        void Init(string[] productNumbers);
        bool IsApplicationActivated(string productNumber);
        string GetCustomerNumber(string productNumber);
        string GetUserEmail(string productNumber);
        string GetUserFirstName(string productNumber);
        string GetUserLastName(string productNumber);
        string GetLicenceEntryName(string code);
        string GetLicenceEntryExpiryDate(string code);
        int GetLicenceEntryMaxUserCount(string code);
        int GetLicenceEntryMaxCasesCount(string code);
        bool HasModule(string moduleNumber);
    }

    /// <summary>
    /// The licence of a product or of one of its modules; the expiry date is in "yyyy-MM-dd" form.
    /// </summary>
    public class LicenceEntry
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ExpiryDate { get; set; }
        public int MaxUserCount { get; set; }
        public int MaxCasesCount { get; set; }
    }

    /// <summary>
    /// The certificate of one activated product: who holds it and the entries for the product and its modules.
    /// </summary>
    public class Certificate
    {
        public string ProductNumber { get; set; }
        public string CustomerNumber { get; set; }
        public string UserEmail { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public List<LicenceEntry> Entries { get; set; } = new List<LicenceEntry>();
    }

    public class MithrandirCertificateReader : IMithrandirCertificateReader
    {
        private static Certificate[] installed = new Certificate[0];
        private List<Certificate> certificates = new List<Certificate>();

        /// <summary>
        /// For tests only: installs these certificates in place of any installed before.
        /// </summary>
        public static void InstallCertificates(params Certificate[] certificates)
        {
            installed = certificates;
        }

        /// <summary>
        /// Takes the installed certificates of the given products.
        /// </summary>
        public void Init(string[] productNumbers)
        {
            certificates = installed.Where(c => productNumbers.Contains(c.ProductNumber)).ToList();
        }

        public bool IsApplicationActivated(string productNumber)
        {
            return certificates.Any(c => c.ProductNumber == productNumber);
        }

        public string GetCustomerNumber(string productNumber)
        {
            return certificate(productNumber).CustomerNumber;
        }

        public string GetUserEmail(string productNumber)
        {
            return certificate(productNumber).UserEmail;
        }

        public string GetUserFirstName(string productNumber)
        {
            return certificate(productNumber).UserFirstName;
        }

        public string GetUserLastName(string productNumber)
        {
            return certificate(productNumber).UserLastName;
        }

        public string GetLicenceEntryName(string code)
        {
            return entry(code).Name;
        }

        public string GetLicenceEntryExpiryDate(string code)
        {
            return entry(code).ExpiryDate;
        }

        public int GetLicenceEntryMaxUserCount(string code)
        {
            return entry(code).MaxUserCount;
        }

        public int GetLicenceEntryMaxCasesCount(string code)
        {
            return entry(code).MaxCasesCount;
        }

        public bool HasModule(string moduleNumber)
        {
            return certificates.SelectMany(c => c.Entries).Any(e => e.Code == moduleNumber);
        }

        private Certificate certificate(string productNumber)
        {
            return certificates.First(c => c.ProductNumber == productNumber);
        }

        private LicenceEntry entry(string code)
        {
            return certificates.SelectMany(c => c.Entries).First(e => e.Code == code);
        }
    }
}
