/*
 * Code-behind for the wizard upload page: it loads its XAML and has a handler that stops Copy and
 * Cut from reaching their default clipboard action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataImporterUI.Views.Pages.Wizard.Upload
{
    /// <summary>
    /// Logique d'interaction pour UploadUC.xaml
    /// </summary>
    public partial class UploadUC : UserControl
    {
        public UploadUC()
        {
            InitializeComponent();
        }

        private void DisableCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting Handled only for Copy and Cut leaves every other routed command free to
            // execute normally.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut)
                e.Handled = true;
        }
    }
}
