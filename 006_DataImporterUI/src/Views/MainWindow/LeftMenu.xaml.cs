using System.Windows;
using System.Windows.Controls;

namespace DataImporterUI.Views.MainWindow
{
    /// <summary>
    /// Logique d'interaction pour LeftMenu.xaml
    /// </summary>
    public partial class LeftMenu : UserControl
    {
        public LeftMenu()
        {
            // The menu buttons have no code handlers in this file, only the layout loaded here.
            this.InitializeComponent();
        }
    }
}
