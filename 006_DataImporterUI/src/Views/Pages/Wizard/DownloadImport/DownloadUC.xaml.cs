/*
 * Code-behind for a wizard download page: it loads its XAML and has a handler that suppresses the
 * Copy and Cut commands while letting all other commands run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataImporterUI.Views.Pages.Wizard.DownloadImport
{
    /// <summary>
    /// Logique d'interaction pour DownloadUC.xaml
    /// </summary>
    public partial class DownloadUC : UserControl
    {
        public DownloadUC()
        {
            InitializeComponent();
        }

        private void DisableCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking the event handled stops the default clipboard action for Copy and Cut only;
            // any other command passes through unchanged.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut)
                e.Handled = true;
        }
    }
}
