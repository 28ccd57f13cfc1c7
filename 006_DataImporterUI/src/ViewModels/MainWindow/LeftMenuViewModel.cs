/*
 * Drives the left navigation menu through bound properties: expand flags for three groups, one
 * underline thickness per sub-item, enabled flags for the Home and Dashboard buttons, and the menu
 * visibility. Three commands each take a tag, which is either a page-path constant or a group tag,
 * set those properties, and then raise LoadPageEvent with the page path to show. A page host must
 * subscribe to LoadPageEvent before any command runs. Two maintenance items open external
 * addresses with Process.Start instead of loading a page.
 */
using DataImporterUI.Helper;
using DataImporterUI.Views.Pages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace DataImporterUI.ViewModels.MainWindow
{
    /// <summary>
    /// Menu Bar on the left side of the window
    /// </summary>
    public class LeftMenuViewModel : ViewModelBase
    {
        /// <summary>
        /// The event carries the relative XAML path that the commands selected, wrapped in
        /// LoadPageEventArgs.
        /// </summary>
        public delegate void LoadPageEventHandler(object sender, LoadPageEventArgs e);
        public event LoadPageEventHandler LoadPageEvent;

        /// <summary>
        /// Relative XAML paths that double as command tags: the same string is compared against the
        /// tag and then passed on in LoadPageEventArgs.
        /// </summary>
        public const string pageRules = "Views/Pages/Configuration.xaml";
        public const string pageConfigPortal = "Views/Pages/Config/ParametersPortal.xaml";
        public const string pageConfigDatabase = "Views/Pages/Config/ParametersDatabase.xaml";
        public const string pageConfigPreferences = "Views/Pages/Config/ParametersPreferences.xaml";
        public const string pageHome = "Views/Pages/Home.xaml";
        public const string pageDashboard = "Views/Pages/Dashboard.xaml";
        public const string pageAbout = "Views/Pages/About.xaml";
        public const string pageWizard = "Views/Pages/Wizard/MainScreen.xaml";

        /// <summary>
        /// Group tags name menu headers rather than pages. They are only matched in the switch
        /// statements and are never sent as a page path.
        /// </summary>
        private const string tagParameters = "Parameters";
        private const string tagConfiguration = "Configuration";
        private const string tagMaintenance = "Maintenance";
        private const string tagDocumentation = "Documentation";
        private const string tagSupport = "Support";

        /// <summary>
        /// External targets opened by the Documentation and Support items through Process.Start.
        /// </summary>
        private const string urlOnlineHelp = "https://wiki.example/pages/viewpage.action?pageId=273974537";
        private const string urlSupport = "https://get.teamviewer.com/example-support";

        /// <summary>
        /// Underline width for the current sub-item. Every command that sets one thickness in a
        /// group sets the others in that group to 0, so at most one underline per group is visible.
        /// </summary>
        public const double thicknessUnderline = 3.5;

        #region Fields

        private double _thicknessLRules;
        private double _thicknessPortal;
        private double _thicknessDatabase;
        private double _thicknessPreferences;  
        private double _thicknessOnlineHelp;
        private double _thicknessSupport;
        private double _thicknessAbout;

        /// <summary>
        /// Nullable bools that all start false. In C#, negating null gives null, so toggling a null
        /// flag leaves it null.
        /// </summary>
        private bool? _isParametersExpanded = false;
        private bool? _isConfigurationExpanded = false;
        private bool? _isMaintenanceExpanded = false;

        /// <summary>
        /// Until it is assigned, this field holds Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _isMenuVisible;

        /// <summary>
        /// Both buttons start enabled. DoNavigateCommand disables the one whose page is being
        /// loaded.
        /// </summary>
        private bool? _isHomeEnabled = true;
        private bool? _isDashboardEnabled = true;
        #endregion// Fields

        /// <summary>
        /// Constructor
        /// </summary>
        public LeftMenuViewModel()
        {
            try
            {
                // All three CanExecute callbacks return true, so the commands are always enabled.
                // A failure during construction is logged and rethrown.
                NavigateCommand = new RelayCommand<object>(DoNavigateCommand, CanNavigateCommand);
                UpdateConfigurationLayoutCommand = new RelayCommand<object>(DoUpdateConfigurationLayoutCommand, CanUpdateConfigurationLayoutCommand);
                UpdateMaintenanceLayoutCommand = new RelayCommand<object>(DoUpdateMaintenanceLayoutCommand, CanUpdateMaintenanceLayoutCommand);
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error($"Error while loading {nameof(LeftMenuViewModel)}", GetType(), ex);
                throw;
            }
        }

        #region Calculate Thickness underline (page configuration)
        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged; ConfigurationItem's setters compare the value first.
        /// </summary>
        public double ThicknessRules
        {
            get { return _thicknessLRules; }
            set
            {
                _thicknessLRules = value; RaisePropertyChanged(() => ThicknessRules);
            }
        }

        public double ThicknessPortal
        {
            get { return _thicknessPortal; }
            set
            {
                _thicknessPortal = value; RaisePropertyChanged(() => ThicknessPortal);
            }
        }

        public double ThicknessDatabase
        {
            get { return _thicknessDatabase; }
            set
            {
                _thicknessDatabase = value; RaisePropertyChanged(() => ThicknessDatabase);
            }
        }

        public double ThicknessPreferences
        {
            get { return _thicknessPreferences; }
            set
            {
                _thicknessPreferences = value; RaisePropertyChanged(() => ThicknessPreferences);
            }
        }
        #endregion


        #region Calculate Thickness underline (page maintenance)

        public double ThicknessOnlineHelp
        {
            get { return _thicknessOnlineHelp; }
            set
            {
                _thicknessOnlineHelp = value; RaisePropertyChanged(() => ThicknessOnlineHelp);
            }
        }

        public double ThicknessSupport
        {
            get { return _thicknessSupport; }
            set
            {
                _thicknessSupport = value; RaisePropertyChanged(() => ThicknessSupport);
            }
        }

        public double ThicknessAbout
        {
            get { return _thicknessAbout; }
            set
            {
                _thicknessAbout = value; RaisePropertyChanged(() => ThicknessAbout);
            }
        }
        #endregion




        #region IsExpanded
        public bool? IsParametersExpanded
        {
            get { return _isParametersExpanded; }
            set { _isParametersExpanded = value; RaisePropertyChanged(() => IsParametersExpanded); }
        }

        public bool? IsConfigurationExpanded
        {
            get { return _isConfigurationExpanded; }
            set { _isConfigurationExpanded = value; RaisePropertyChanged(() => IsConfigurationExpanded); }
        }

        public bool? IsMaintenanceExpanded
        {
            get { return _isMaintenanceExpanded; }
            set { _isMaintenanceExpanded = value; RaisePropertyChanged(() => IsMaintenanceExpanded); }
        }



        public bool? IsHomeEnabled
        {
            get
            {
                return _isHomeEnabled;
            }
            set
            {
                _isHomeEnabled = value;
                RaisePropertyChanged(() => IsHomeEnabled);
            }
        }

        public bool? IsDashboardEnabled
        {
            get
            {
                return _isDashboardEnabled;
            }
            set
            {
                _isDashboardEnabled = value;
                RaisePropertyChanged(() => IsDashboardEnabled);
            }
        }
        #endregion // IsExpanded

        #region MenuVisibility

        public Visibility IsMenuVisible
        {
            get
            {
                return _isMenuVisible;
            }
            set
            {
                _isMenuVisible = value;
                RaisePropertyChanged(() => IsMenuVisible);
            }
        }

        /// <summary>
        /// Shown only when the configured product name is DIConst.ProductNameOpenBee. The value is
        /// computed on each read and never raises a change notification.
        /// </summary>
        public Visibility MenuSupportVisibility
        {
            get
            {
                if (DICommon.DIConfig.DIConfigInstance.ProductName == DICommon.DIConst.ProductNameOpenBee)
                {
                    return Visibility.Visible;
                }
                else return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Follows the same rule as MenuSupportVisibility: it is computed from the configured
        /// product name on every read and never raises a change notification.
        /// </summary>
        public Visibility MenuHelpVisibility
        {
            get
            {
                if (DICommon.DIConfig.DIConfigInstance.ProductName == DICommon.DIConst.ProductNameOpenBee)
                {
                    return Visibility.Visible;
                }
                else return Visibility.Collapsed;
            }
        }

        #endregion

        #region COMMAND NAVIGATE
        public ICommand NavigateCommand { get; set; }

        public bool CanNavigateCommand(object tag)
        {
            return true;
        }

        /// <summary>
        /// Called by NavigateCommand and also directly, for example from
        /// ConfigurationItem.DoButtonDashboard. It resets every flag and underline, then disables
        /// the Home or Dashboard button when the tag is that page's path. Any other tag leaves both
        /// buttons enabled.
        /// </summary>
        public void DoNavigateCommand(object tag)
        {
            try
            {
                ResetMenuStyle();

                // Convert.ToString turns a null tag into an empty string, which matches no page.
                // The later tag.ToString() then throws, the catch logs it, and no page is loaded.
                if (Convert.ToString(tag) == pageHome)
                {
                    IsHomeEnabled = false;
                }
                else if (Convert.ToString(tag) == pageDashboard)
                {
                    IsDashboardEnabled = false;
                }


                if (LoadPageEvent != null)
                {
                    LoadPageEvent(this, new LoadPageEventArgs(tag.ToString()));
                }
                else
                {
                    // With no subscriber, this exception is caught just below and only logged; the
                    // flag reset done above stays in effect.
                    throw new Exception("LoadPageEvent must be defined");
                }
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error("Error DoNavigateCommand", GetType(), ex);
            }
        }
        #endregion

        #region COMMAND UPDATE CONFIGURATION LAYOUT
        public ICommand UpdateConfigurationLayoutCommand { get; set; }

        public bool CanUpdateConfigurationLayoutCommand(object tag)
        {
            return true;
        }

        /// <summary>
        /// Handles the configuration group by switching on the tag. For example, pageConfigDatabase
        /// expands Configuration and Parameters, underlines Database only, and loads that page.
        /// Every case ends by re-enabling Home and Dashboard, and an unknown tag changes only those
        /// two flags.
        /// </summary>
        public void DoUpdateConfigurationLayoutCommand(object tag)
        {
            try
            {
                var newTag = Convert.ToString(tag);
                switch (newTag)
                {
                    case tagConfiguration:
                        IsMaintenanceExpanded = false;
                        // Toggle: clicking the header while the group is expanded collapses it and
                        // loads no page.
                        IsConfigurationExpanded = !IsConfigurationExpanded;

                        // si nous sommes sur la page pageRules, mais que le portal et la base de données ne sont pas
                        // correctement du renseignés, on ferme l'arbre et redirige l'utilisateur à la page du portal
                        if (IsConfigurationExpanded == true)
                        {
                            // The checks run in order. A missing portal address or API key leads
                            // to the portal page first; only after that does a missing database
                            // server or database name lead to the database page. The recursive
                            // call runs the matching case below, which reopens the group and loads
                            // the page, and the menu is then collapsed.
                            if (DICommon.DIConfig.DIConfigInstance == null || DICommon.DIConfig.DIConfigInstance.PortalConfig == null || string.IsNullOrEmpty(DICommon.DIConfig.DIConfigInstance.PortalConfig.Address) || string.IsNullOrEmpty(DICommon.DIConfig.DIConfigInstance.PortalConfig.ApiKey))
                            {
                                DoUpdateConfigurationLayoutCommand(pageConfigPortal);
                                IsMenuVisible = Visibility.Collapsed;
                            }
                            else if (DICommon.DIConfig.DIConfigInstance.DbConfig == null || string.IsNullOrEmpty(DICommon.DIConfig.DIConfigInstance.DbConfig.ServerName) || string.IsNullOrEmpty(DICommon.DIConfig.DIConfigInstance.DbConfig.Database))
                            {
                                DoUpdateConfigurationLayoutCommand(pageConfigDatabase);
                                IsMenuVisible = Visibility.Collapsed;
                            }
                            else
                            {
                                // The event is raised here without the null check done in
                                // DoNavigateCommand. With no subscriber, the resulting
                                // NullReferenceException is caught and logged below.
                                LoadPageEvent(this, new LoadPageEventArgs(pageRules));

                                ThicknessRules = thicknessUnderline;
                                ThicknessPortal = 0;
                                ThicknessDatabase = 0;
                                ThicknessPreferences = 0;
                            }
                        }
                        break;

                        // si on ouvre le menu des rules, on n'affiche pas l'underline
                        // sous la page des paramètres...
                    case pageRules:
                        // Opening Rules collapses Parameters but keeps the Configuration group
                        // open.
                        IsParametersExpanded = false;
                        IsConfigurationExpanded = true ;

                        ThicknessRules = thicknessUnderline;
                        ThicknessPortal = 0;
                        ThicknessDatabase = 0;
                        ThicknessPreferences = 0;

                        LoadPageEvent(this, new LoadPageEventArgs(tag.ToString()));
                        break;

                        // si on ouvre le menu des paramètres...
                    case tagParameters:
                        // A header click toggles the Parameters subtree and, in both directions,
                        // loads the portal page with its underline.
                        IsParametersExpanded = !IsParametersExpanded;

                        ThicknessRules = 0;
                        ThicknessPortal = thicknessUnderline;
                        ThicknessDatabase = 0;
                        ThicknessPreferences = 0;

                        LoadPageEvent(this, new LoadPageEventArgs(pageConfigPortal));
                        break;

                        // ...et si on ouvre le menu Portal
                    case pageConfigPortal:
                        IsConfigurationExpanded = true;
                        IsParametersExpanded = true;

                        ThicknessRules = 0;
                        ThicknessPortal = thicknessUnderline;
                        ThicknessDatabase = 0;
                        ThicknessPreferences = 0;

                        LoadPageEvent(this, new LoadPageEventArgs(tag.ToString()));
                        break;

                        // ...et si on click sur le menu Database, on n'affiche pas l'underline
                        // sous la page des paramètres
                    case pageConfigDatabase:
                        IsConfigurationExpanded = true;
                        IsParametersExpanded = true;

                        ThicknessRules = 0;
                        ThicknessPortal = 0;
                        ThicknessDatabase = thicknessUnderline;
                        ThicknessPreferences = 0;

                        LoadPageEvent(this, new LoadPageEventArgs(tag.ToString()));
                        break;

                        // ...et si on click sur le menu des preferences, on n'affiche pas l'underline
                        // sous la page des paramètres
                    case pageConfigPreferences:
                        // Unlike Portal and Database, Preferences leaves both expansion flags as
                        // they were.
                        ThicknessRules = 0;
                        ThicknessPortal = 0;
                        ThicknessDatabase = 0;
                        ThicknessPreferences = thicknessUnderline;

                        LoadPageEvent(this, new LoadPageEventArgs(tag.ToString()));
                        break;
                }
                // Runs after every case, so leaving Home or Dashboard through this menu re-enables
                // both buttons.
                IsHomeEnabled = true;
                IsDashboardEnabled = true;
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error("Error DoUpdateConfigurationLayoutCommand", GetType(), ex);
            }
        }
        #endregion

        #region COMMAND UPDATE MAINTENANCE LAYOUT
        public ICommand UpdateMaintenanceLayoutCommand { get; set; }

        public bool CanUpdateMaintenanceLayoutCommand(object tag)
        {
            return true;
        }

        /// <summary>
        /// Maintenance group. Only About loads a page; Documentation and Support move the underline
        /// and start their external address, so the current page stays on screen. The header tag
        /// collapses Configuration and always expands Maintenance rather than toggling it.
        /// </summary>
        public void DoUpdateMaintenanceLayoutCommand(object tag)
        {
            try
            {
                switch (Convert.ToString(tag))
                {
                    case tagMaintenance:
                        IsConfigurationExpanded = false;
                        IsMaintenanceExpanded = true;
                        break;

                    case tagDocumentation:
                        ThicknessOnlineHelp = thicknessUnderline;
                        ThicknessSupport = 0;
                        ThicknessAbout = 0;
                        // If Process.Start throws, the catch logs the error, and the underline
                        // change made just above stays in place.
                        Process.Start(urlOnlineHelp);
                        break;

                    case tagSupport:
                        ThicknessOnlineHelp = 0;
                        ThicknessSupport = thicknessUnderline;
                        ThicknessAbout = 0;
                        Process.Start(urlSupport);
                        break;

                    case pageAbout:
                        ThicknessOnlineHelp = 0;
                        ThicknessSupport = 0;
                        ThicknessAbout = thicknessUnderline;
                        LoadPageEvent(this, new LoadPageEventArgs(tag.ToString()));
                        break;
                }
                IsHomeEnabled = true;
                IsDashboardEnabled = true;
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error("Error DoUpdateMaintenanceLayoutCommand", GetType(), ex);
            }
        }
        #endregion

        /// <summary>
        /// Reset the style of each menu item before displaying another menu
        /// </summary>
        private void ResetMenuStyle()
        {
            // IsMenuVisible is not touched here, so a menu collapsed by the configuration checks
            // stays collapsed after navigation.
            IsHomeEnabled = true;
            IsDashboardEnabled = true;

            IsMaintenanceExpanded = false;
            IsConfigurationExpanded = false;
            IsParametersExpanded = false;

            ThicknessRules = 0;
            ThicknessPortal = 0;
            ThicknessDatabase = 0;
            ThicknessPreferences = 0;

            ThicknessOnlineHelp = 0;
            ThicknessSupport = 0;
            ThicknessAbout = 0;
        }
    }

    
}
