/*
 * Code-behind for the preferences parameters control: it loads the XAML layout, then gives the
 * view a new ParametersPreferencesViewModel as its data context.
 */
using System.Windows.Controls;
using DataImporterUI.ViewModels.Config;

namespace DataImporterUI.Pages.Config
{
    /// <summary>
    /// Interaction logic for ParametersPreferences.xaml
    /// </summary>
    public partial class ParametersPreferences : UserControl
    {
        public ParametersPreferences()
        {
            InitializeComponent();

            this.DataContext = new ParametersPreferencesViewModel();
        }
    }
}
