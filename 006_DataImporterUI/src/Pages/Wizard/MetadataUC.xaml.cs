using System.Windows.Controls;

namespace DataImporterUI.Pages.Wizard
{
    /// <summary>
    /// Interaction logic for MetadataUC.xaml. Its DataContext is the MetadataUCViewModel set by MainScreen.
    /// </summary>
    public partial class MetadataUC : UserControl
    {
        public MetadataUC()
        {
            InitializeComponent();
        }
    }
}
