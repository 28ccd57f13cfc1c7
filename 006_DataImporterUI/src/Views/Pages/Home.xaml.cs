using System.Windows.Controls;

namespace DataImporterUI.Views.Pages
{
    /// <summary>
    /// Interaction logic for Home.xaml: the welcome page shown once the portal and the database
    /// are configured.
    /// </summary>
    public partial class Home : Page
    {
        public Home()
        {
            InitializeComponent();
        }
    }
}
