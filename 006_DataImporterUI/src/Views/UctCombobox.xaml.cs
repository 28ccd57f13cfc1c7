/*
 * Code-behind for a reusable combo box control that only loads its XAML.
 */
using DataImporterUI.ViewModels;
using System.Windows.Controls;

namespace DataImporterUI.Views
{
    /// <summary>
    /// Logique d'interaction pour UctCombobox.xaml
    /// </summary>
    public partial class UctCombobox : UserControl
    {
        public UctCombobox()
        {
            InitializeComponent();
        }
    }
}
