/*
 * Code-behind for the wizard synchronization page, which only loads its XAML layout.
 */
using DataImporterUI.Properties;
using System.Windows;
using System.Windows.Controls;

namespace DataImporterUI.Views.Pages.Wizard.SynchronizationImport
{
    /// <summary>
    /// Logique d'interaction pour SynchronizationUC.xaml
    /// </summary>
    public partial class SynchronizationUC : UserControl
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SynchronizationUC()
        {
            // Builds the visual tree declared in the XAML; nothing else is set up here.
            InitializeComponent();
        }
        #endregion
    }
}
