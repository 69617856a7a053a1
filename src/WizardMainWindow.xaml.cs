using System.Diagnostics;
using System.IO;
using System.Windows;


namespace Cyvevia.Utils.Licence.LicenceManager
{
    /// <summary>
    /// Interaction logic for WizardMainWindow.xaml
    /// </summary>
    public partial class WizardMainWindow : Window
    {
        /// <summary>
        /// The in-memory trace log, which the launcher copies to a file when the wizard fails.
        /// </summary>
        public static readonly MemoryStream TraceListnerSource = new MemoryStream();

        public WizardMainWindow(string[] args)
        {
            InitializeComponent();
            Trace.WriteLine(string.Join(" ", args), "Arguments");
        }
    }
}
