using System.Reflection;
using System.Windows.Controls;

namespace DataImporterUI.Views.Pages
{
    /// <summary>
    /// Interaction logic for About.xaml: the application name and version.
    /// </summary>
    public partial class About : Page
    {
        public About()
        {
            InitializeComponent();
            this.textBlockVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
