using System.Windows.Controls;

namespace DataImporterUI.Views.Pages
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml: hosts the dashboard control.
    /// </summary>
    public partial class Dashboard : Page
    {
        public Dashboard()
        {
            InitializeComponent();
        }
    }
}
