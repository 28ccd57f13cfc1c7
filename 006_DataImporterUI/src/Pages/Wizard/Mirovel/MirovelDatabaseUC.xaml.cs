using System.Windows.Controls;

namespace DataImporterUI.Pages.Wizard.Mirovel
{
    /// <summary>
    /// Interaction logic for MirovelDatabaseUC.xaml
    /// </summary>
    public partial class MirovelDatabaseUC : UserControl
    {
        /// <summary>
        /// Builds the controls declared in the XAML for this wizard page; nothing else happens
        /// here.
        /// </summary>
        public MirovelDatabaseUC()
        {
            InitializeComponent();
        }
    }
}
