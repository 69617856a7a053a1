/*
 * Depending on its first argument, the program either writes an XML summary of licence activation
 * to a file and exits, or runs the activation wizard as a modal dialog. In the licence-information
 * path, OnStartup builds a ProductLicensDataGenerator: it parses the arguments and starts the
 * certificate reader with the product numbers, then GenerateLicenseData queries that reader and
 * saves the XML. In the wizard path, tracing is routed into the wizard's shared trace stream. If
 * the wizard throws, that stream is copied to a log file in the temp folder before the process
 * exits.
 */
using System;
using System.IO;
using Cyvevia.Utils.Licence.LicenceManager;
using System.Diagnostics;
using System.Xml;
using System.Collections.Generic;


namespace Cyvevia.Utils.Licence.LicenceManagerLauncher
{
    public class ProductLicensDataGenerator
    {
        /// <summary>
        /// Output path: the first argument with its "-getLicenseInformation:" prefix removed, e.g.
        /// "-getLicenseInformation:out.xml" gives "out.xml".
        /// </summary>
        private string resultFileName;
        private string[] productNumbers;
        private string[] moduleNumbers;
        /// <summary>
        /// Keeps the order of productNumbers, so index 0 is the first product the reader reports as
        /// activated.
        /// </summary>
        private List<string> activatedProductNumbers = new List<string>();

        private MithrandirCertificateReader.IMithrandirCertificateReader mcr;


        /// <summary>
        /// Parsing must run before Init, because Init receives the productNumbers array that
        /// parsing fills.
        /// </summary>
        public ProductLicensDataGenerator(string[] args)
        {
            parseCommandLine(args);

            mcr = new MithrandirCertificateReader.MithrandirCertificateReader();
            mcr.Init(productNumbers);
        }

        private void parseCommandLine(string[] args)
        {
            resultFileName = args[0].Replace("-getLicenseInformation:", string.Empty);

            // With four or more arguments, products come from args[2] and modules from args[3],
            // and args[1] is not read. Otherwise args[1] is one comma list.
            if(args.Length > 3)
            {
                productNumbers = args[2].Replace("-productNumbers:", string.Empty).Split(',');
                moduleNumbers = args[3].Replace("-moduleNumbers:", string.Empty).Split(',');
            }
            else
            {
                // Empty entries are dropped, so "P1,,M1" splits to {P1, M1}: P1 becomes the only
                // product and M1 a module.
                string[] splitted = args[1].Split(new string[] { ",", }, StringSplitOptions.RemoveEmptyEntries);
                productNumbers = new string[] { splitted[0] };

                // A single entry gives a zero-length module array, which makes GenerateLicenseData
                // skip the modules element.
                moduleNumbers = new string[splitted.Length - 1];
                if(splitted.Length > 1)
                {
                    Array.Copy(splitted, 1, moduleNumbers, 0, splitted.Length - 1);
                }
            }
        }

        public bool GenerateLicenseData()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.AppendChild(doc.CreateElement("productLicenseData")) as XmlElement;

            bool activated = false;

            // "activated" becomes true if any product is activated, not only if all are.
            foreach(string productNumber in productNumbers)
            {
                if(mcr.IsApplicationActivated(productNumber))
                {
                    activated = true;
                    activatedProductNumbers.Add(productNumber);
                }


            }

            root.SetAttribute("activated", activated.ToString());

            if(activated)
            {
                // Customer and user attributes always come from the first activated product.
                root.SetAttribute("customerNumber", mcr.GetCustomerNumber(activatedProductNumbers[0]));
                root.SetAttribute("userEmail", mcr.GetUserEmail(activatedProductNumbers[0]));
                root.SetAttribute("userFirstName", mcr.GetUserFirstName(activatedProductNumbers[0]));
                root.SetAttribute("userLastName", mcr.GetUserLastName(activatedProductNumbers[0]));

                XmlElement app = root.AppendChild(doc.CreateElement("application")) as XmlElement;
                // With one activated product its entry is copied as is. With several, the name is
                // blank, the latest expiry wins and both counts are fixed at 1.
                if(activatedProductNumbers.Count == 1)
                {
                    app.SetAttribute("applicationName", mcr.GetLicenceEntryName(activatedProductNumbers[0]));
                    app.SetAttribute("experiationDate", mcr.GetLicenceEntryExpiryDate(activatedProductNumbers[0]));
                    app.SetAttribute("maxUserCount", mcr.GetLicenceEntryMaxUserCount(activatedProductNumbers[0]).ToString());
                    app.SetAttribute("maxCasesCount", mcr.GetLicenceEntryMaxCasesCount(activatedProductNumbers[0]).ToString());
                }
                else
                {
                    app.SetAttribute("applicationName", "");
                    DateTime latestDate = DateTime.MinValue;
                    foreach (string productNumber in activatedProductNumbers)
                    {
                        // ParseExact throws if the reader returns another format. The exception
                        // reaches OnStartup, which exits with -1.
                        DateTime date = DateTime.ParseExact(mcr.GetLicenceEntryExpiryDate(productNumber), "yyyy-MM-dd", null);

                        if(date > latestDate)
                        {
                            latestDate = date;
                        }
                    }
                    app.SetAttribute("experiationDate", latestDate.ToString("yyyy-MM-dd"));
                    app.SetAttribute("maxUserCount", 1.ToString());
                    app.SetAttribute("maxCasesCount", 1.ToString());

                }

                // A modules element is added whenever module numbers were given, but it may stay
                // empty, because only modules for which HasModule is true get a child.
                if(moduleNumbers.Length > 0)
                {
                    XmlElement modulesNode = app.AppendChild(doc.CreateElement("modules")) as XmlElement;
                    foreach(string moduleNumber in moduleNumbers)
                    {
                        if(mcr.HasModule(moduleNumber))
                        {
                            XmlElement module = modulesNode.AppendChild(doc.CreateElement("module")) as XmlElement;

                            module.SetAttribute("moduleCode", moduleNumber);
                            module.SetAttribute("moduleName", mcr.GetLicenceEntryName(moduleNumber));
                            module.SetAttribute("experiationDate", mcr.GetLicenceEntryExpiryDate(moduleNumber));
                            module.SetAttribute("maxUserCount", mcr.GetLicenceEntryMaxUserCount(moduleNumber).ToString());
                            module.SetAttribute("maxCasesCount", mcr.GetLicenceEntryMaxCasesCount(moduleNumber).ToString());
                        }
                    }
                }
            }

            // Save replaces any existing file. The method returns true whenever it reaches this
            // point, and failures surface only as exceptions.
            doc.Save(resultFileName);

            return true;
        }
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        /// <summary>
        /// AutoFlush pushes each trace write into TraceListnerSource at once, so the stream is
        /// complete if it is later copied to the log file. The first entry records the running
        /// executable's file version.
        /// </summary>
        private void setupLogging()
        {

            Trace.AutoFlush = true;
            Trace.Listeners.Add(new TextWriterTraceListener(WizardMainWindow.TraceListnerSource));
            Trace.WriteLine(FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName)).FileVersion, "License Manager Version");
        }
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {

            // This mode shows no UI and always ends the process: exit code 0 on success, -1 on any
            // exception.
            if(e.Args.Length > 0 && e.Args[0].StartsWith("-getLicenseInformation"))
            {
                try
                {
                    ProductLicensDataGenerator g = new ProductLicensDataGenerator(e.Args);
                    g.GenerateLicenseData();
                }
                catch(Exception)
                {
                    Environment.Exit(-1);
                }

                Environment.Exit(0);

            }

            // Logging is set up only for the wizard path.
            this.setupLogging();

            WizardMainWindow wizard = null;
            try
            {
                wizard = new WizardMainWindow(e.Args);

                wizard.ShowDialog();

            }
            catch(Exception ex)
            {
                // FileMode.Create overwrites the log from any earlier failure.
                FileStream logFile = new FileStream(Path.Combine(Path.GetTempPath(), "ZenteViaLicenseManager.log"), FileMode.Create);
                // The stream is rewound so that CopyTo copies the whole trace from the start, not
                // just the bytes after the last write.
                WizardMainWindow.TraceListnerSource.Position = 0;
                WizardMainWindow.TraceListnerSource.CopyTo(logFile);
                logFile.Flush();
                logFile.Close();
                System.Windows.MessageBox.Show(string.Format("Ett fel har inträffat. Aktiveringsguiden avslutas med följande meddelande: {0}", ex.Message), "Renbenor Licenshanterare - Aktiveringsguide");
                Environment.Exit(1);
            }

        }
    }
}
