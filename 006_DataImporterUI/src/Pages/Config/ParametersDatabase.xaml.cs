/*
 * Code-behind for the database parameters control: it loads the XAML layout, then gives the view a
 * new ParametersDatabaseViewModel as its data context.
 */
using System.Windows.Controls;
using DataImporterUI.ViewModels.Config;

namespace DataImporterUI.Pages.Config
{
    /// <summary>
    /// Interaction logic for ParametersDatabase.xaml
    /// </summary>
    public partial class ParametersDatabase : UserControl
    {
        public ParametersDatabase()
        {
            InitializeComponent();

            this.DataContext = new ParametersDatabaseViewModel();
        }
    }
}
