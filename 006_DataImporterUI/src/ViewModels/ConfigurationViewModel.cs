/*
 * Builds the configuration list screen. The constructor reads all configurations and adds one
 * ConfigurationItem per configuration to the static ConfigurationsList, with its last import's
 * status and, for generic configurations, the file extension. It then sets the empty-state
 * visibility and places the button from the measured width of the longest name. The
 * new-configuration command opens the wizard with a fresh Configuration. Load errors are logged
 * and shown in a message box.
 */
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DICommon;
using DICommon.Helper;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DataImporterUI.ViewModels
{
    public class ConfigurationViewModel : PropertyChangedClass
    {
        private List<Configuration> configurations;
        private Visibility isNoConfiguration;

        public ConfigurationViewModel()
        {
            try
            {
                NewConfigurationCommand = new RelayCommand<object>(DoNewConfigurationCommand, CanNewConfigurationCommand);

                // The list is static and shared, so it is cleared first; otherwise each
                // construction would append the rows again.
                ConfigurationsList.Clear();

                configurations = DbAccess.GetConfigurations(Utility.MySqlConnectionInstance);
                foreach (Configuration config in configurations)
                {
                    // Only generic configurations read a file extension; the others keep the
                    // enum's default value.
                    FileExtension fileType = default(FileExtension);
                    switch (config.ConfigType)
                    {
                        case ((int)ConfigurationType.Generic):
                            GenericConfig genericConfig = ObjectXMLSerializer<GenericConfig>.Deserialize(config.ByteArrayConfig);
                            fileType = genericConfig.FileExtension;
                            break;
                    }
                    // Each row shows the status of the configuration's last import (0 when it has none).
                    int status = Utility.GetLastImport(config.ConfigID)?.ImportStatus ?? 0;
                    ConfigurationsList.Add(new ConfigurationItem(config.ConfigID, config.ConfigName, config.ConfigType, status, fileType));
                }

                if(ConfigurationsList.Count > 0)
                {
                    IsNoConfiguration = Visibility.Collapsed;
                    // The left margin is 390 plus the longest name's width plus 50, capped at 840:
                    // a width of 200 gives 640, while 500 would give 940, so 840 stays. A
                    // measuring failure also keeps 840.
                    double buttonMarginDefaultValue = 840;
                    try
                    {
                        // Longest by character count, not by rendered width.
                        string longestString = ConfigurationsList.OrderByDescending(x => x.ConfigurationName.Length).Select(x => x.ConfigurationName).FirstOrDefault();
                        int marginValue = 390;
                        double widthLongestString = GetWidthString(longestString) + 50;
                        if (marginValue + widthLongestString < buttonMarginDefaultValue)
                        {
                            buttonMarginDefaultValue = marginValue + widthLongestString;
                        }
                    }
                    catch(Exception ex)
                    {
                        LogManager.Error("An error occurred while calculating margin", this.GetType(), ex);
                    }
                    ButtonMargin = new Thickness(buttonMarginDefaultValue, 30, 0, 20);
                }
                else
                {
                    IsNoConfiguration = Visibility.Visible;
                    // With no configurations the button is placed at the left edge, next to the
                    // empty-state message.
                    ButtonMargin = new Thickness(0, 30, 0, 20);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occurred while loading configurations", GetType(), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporter_ErrorLoadingConfigurationsList, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static ObservableCollection<ConfigurationItem> ConfigurationsList { get; set; } = new ObservableCollection<ConfigurationItem>();

        public Visibility IsNoConfiguration
        {
            get
            {
                return isNoConfiguration;
            }
            set
            {
                isNoConfiguration = value;
                OnPropertyChanged("IsNoConfiguration");
            }
        }

        /// <summary>
        /// Set only in the constructor and raises no change notification.
        /// </summary>
        public System.Windows.Thickness ButtonMargin { get; set; }

        public System.Windows.Input.ICommand NewConfigurationCommand { get; set; }
        public bool CanNewConfigurationCommand(object tag)
        {
            return true;
        }
        public void DoNewConfigurationCommand(object tag)
        {
            try
            {
                ((DataImporterUI.MainWindow)Application.Current.MainWindow).mainFrame.NavigationService.Navigate(new Uri("Views/Pages/Wizard/MainScreen.xaml", UriKind.RelativeOrAbsolute));
                // The wizard's static Configuration is replaced after the navigation request, so
                // the wizard starts from an empty configuration.
                ViewModels.Wizard.MainScreenViewModel.Configuration = new Configuration();
            }
            catch (Exception ex)
            {
                LogManager.Error("Error DoNewConfigurationCommand", this.GetType(), ex);
            }
        }

        private double GetWidthString(string input)
        {
            // Measured in 14-point Verdana in display formatting mode; the width is in
            // device-independent units, the same units as the margin.
            var formattedString = new FormattedText(input, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 14, Brushes.Black, new NumberSubstitution(), TextFormattingMode.Display);
            return formattedString.Width;
        }
    }
}
