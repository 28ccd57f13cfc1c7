/*
 * Window for configuring metadata: it gives the view model the XPath it receives and has custom
 * close and minimize buttons.
 */
using System.Windows;
using System.Windows.Controls;
using DataImporterUI.ViewModels;
using DataImporterUI.ViewModels.AddFilingCategory;
using DICommon;
using DataImporterDAO;
using GalaSoft.MvvmLight.Messaging;

namespace DataImporterUI.Views.Windows
{
    /// <summary>
    /// Interaction logic for ConfigureMetadata.xaml
    /// </summary>
    public partial class ConfigureMetadata : Window
    {
        public ConfigureMetadata(string metadataXPath)
        {
            InitializeComponent();
            // The view model is built from the XPath passed to the constructor, so each window
            // instance is bound to one metadata location.
            this.DataContext = new ConfigureMetadataViewModel(metadataXPath);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
