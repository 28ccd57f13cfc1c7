using System.Windows;
using DataImporterUI.ViewModels.Config;

namespace DataImporterUI.Views.Windows
{
    /// <summary>
    /// Interaction logic for ParametersMySQL.xaml: installs a local MySQL server. Opened from the
    /// database parameters page, which closes it once the server is installed.
    /// </summary>
    public partial class ParametersMySQL : Window
    {
        public ParametersMySQL()
        {
            InitializeComponent();
            this.DataContext = new ParametersMySQLViewModel();
        }
    }
}
