using System.Windows.Controls;

namespace DataImporterUI.Pages.Wizard
{
    /// <summary>
    /// Interaction logic for GenericFileLoaderUC.xaml. Its DataContext is the GenericFileLoaderUCViewModel set by MainScreen.
    /// </summary>
    public partial class GenericFileLoaderUC : UserControl
    {
        public GenericFileLoaderUC()
        {
            InitializeComponent();
        }
    }
}
