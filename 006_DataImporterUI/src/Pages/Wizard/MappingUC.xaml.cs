using DataImporterUI.ViewModels.Wizard;
using System.Windows.Controls;

namespace DataImporterUI.Pages.Wizard
{
    /// <summary>
    /// Interaction logic for MappingUC.xaml. Its DataContext is the MappingUCViewModel set by
    /// MainScreen.
    /// </summary>
    public partial class MappingUC : UserControl
    {
        public MappingUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the selection change of a portal index combobox to the view model, which enables
        /// the index left and disables the one taken in every combobox.
        /// </summary>
        private void PortalIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as MappingUCViewModel)?.DisableSelectedIndexPortalCommand.Execute(e);
        }
    }
}
