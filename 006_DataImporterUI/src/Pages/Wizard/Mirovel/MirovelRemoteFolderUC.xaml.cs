/*
 * Loads the XAML layout of this wizard step control; it sets no data context and adds no logic
 * here.
 */
using System.Windows.Controls;

namespace DataImporterUI.Pages.Wizard.Mirovel
{
    /// <summary>
    /// Interaction logic for MirovelRemoteFolderUC.xaml
    /// </summary>
    public partial class MirovelRemoteFolderUC : UserControl
    {
        public MirovelRemoteFolderUC()
        {
            InitializeComponent();
        }
    }
}
