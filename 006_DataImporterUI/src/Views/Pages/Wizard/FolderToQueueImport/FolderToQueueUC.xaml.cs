/*
 * Code-behind for the wizard page that moves a folder into a queue: it loads its XAML and has a
 * handler that cancels the Copy and Cut commands it receives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace DataImporterUI.Views.Pages.Wizard.FolderToQueueImport
{
    /// <summary>
    /// Logique d'interaction pour FolderToQueueUC.xaml
    /// </summary>
    public partial class FolderToQueueUC : UserControl
    {
        public FolderToQueueUC()
        {
            InitializeComponent();

        }

        private void DisableCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // Only Copy and Cut are marked handled, which skips their default clipboard action;
            // every other command keeps its normal behaviour.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut)
                e.Handled = true;
        }

 
    }
}
