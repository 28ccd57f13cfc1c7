using System.Windows;
using System.Windows.Controls;

namespace DataImporterUI.Views.MainWindow
{
    /// <summary>
    /// Logique d'interaction pour Header.xaml
    /// </summary>
    public partial class Header : UserControl
    {
        public Header()
        {
            // The header holds no behaviour, only the layout loaded here.
            this.InitializeComponent();
        }

    }
}
