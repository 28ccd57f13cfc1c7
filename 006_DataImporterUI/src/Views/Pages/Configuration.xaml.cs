using System.Windows.Controls;

namespace DataImporterUI.Views.Pages
{
    /// <summary>
    /// Interaction logic for Configuration.xaml: the list of configurations.
    /// </summary>
    public partial class ConfigurationPage : Page
    {
        public ConfigurationPage()
        {
            InitializeComponent();
        }
    }
}
