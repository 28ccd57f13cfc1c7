using System.Windows.Controls;

namespace DataImporterUI.Pages.Wizard
{
    /// <summary>
    /// Interaction logic for FolderUC.xaml. Its DataContext is the FolderUCViewModel set by MainScreen.
    /// </summary>
    public partial class FolderUC : UserControl
    {
        public FolderUC()
        {
            InitializeComponent();
        }
    }
}
