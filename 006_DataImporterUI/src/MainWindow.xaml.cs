/*
 * Main shell window that sets up logging, the dashboard view model and a service, and reports
 * unhandled exceptions from any thread. Once it has loaded, it subscribes to the left menu's page
 * requests and picks the first page. The portal settings page comes first, then the database
 * settings page, with the menu hidden until both are configured; otherwise it opens Home. Menu
 * navigation asks for confirmation before leaving the wizard screen. Closing the window closes the
 * shared MySQL connection.
 */
using DataImporterUI.Helper;
using DataImporterUI.ViewModels.MainWindow;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using DICommon;
using DICommon.Helper;
using DICommon.Resources;

namespace DataImporterUI
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    #region ATTRIBUTES
    /// <summary>
    /// Set in Window_Loaded from the left menu's DataContext, so it is null until the window has
    /// loaded.
    /// </summary>
    public LeftMenuViewModel leftmenuViewModel;
    public DashboardViewModel DashboardViewModel;
    public DataImporterUI.Windows.ImportDetailsWindow DetailsWindow;

    #endregion

    #region EVENTS
    public event LeftMenuViewModel.LoadPageEventHandler LoadPageEvent;

    #endregion

    #region CONSTRUCTORS

    public MainWindow()
    {
      try
      {
        DIUtility.InitLog4net();
        InitializeComponent();

        this.Title = Resource.DataImporterApplicationName;

        this.DashboardViewModel = new DashboardViewModel();

        Utility.StartService();

        // Catch All Exceptions:
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      }
      catch (Exception exception)
      {
        // A failure at any step is shown to the user and the window is still built; if the failure
        // comes before the hook below, unhandled exceptions are not caught.
        MessageBox.Show(exception.Message, Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
    #endregion

    #region EXCEPTION-MANAGEMENT
    // Exceptions thrown not in the main thread are catched here
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs ex)
    {
      // ExceptionObject is typed as object, so it is cast to read its message and pass it to the
      // logger.
      Exception exception = ex.ExceptionObject as Exception;
      MessageBox.Show(exception.Message, Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      LogManager.Error("CurrentDomain_UnhandledException", this.GetType(), exception);
    }

    #endregion

    #region WINDOW-EVENTS
    /// <summary>
    /// Event fired when main window is closing.
    /// Close the connection with the database.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // Runs on every close, because the handler never sets e.Cancel.
      DbAccess.CloseConnection(DICommon.Helper.Utility.MySqlConnectionInstance);
    }

    /// <summary>
    /// Event fired when main window is loaded.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The menu's view model comes from its XAML DataContext; if it is not a LeftMenuViewModel,
      // no page requests are subscribed.
      this.leftmenuViewModel = this.leftMenu.DataContext as LeftMenuViewModel;
      if (this.leftmenuViewModel != null)
      {
        this.leftmenuViewModel.LoadPageEvent += leftMenu_LoadPageEvent;
      }

      // Hides the frame's back/forward bar, so pages change only through the left menu.
      this.mainFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

      // Portal settings are checked before database settings. For example, a config with an
      // address and API key but an empty Database opens ParametersDatabase.xaml, with the menu
      // collapsed.
      if (DICommon.DIConfig.DIConfigInstance == null || DICommon.DIConfig.DIConfigInstance.PortalConfig == null || string.IsNullOrEmpty(DICommon.DIConfig.DIConfigInstance.PortalConfig.Address) || string.IsNullOrEmpty(DICommon.DIConfig.DIConfigInstance.PortalConfig.ApiKey))
      {
        this.leftmenuViewModel.DoUpdateConfigurationLayoutCommand("Views/Pages/Config/ParametersPortal.xaml");
        this.leftmenuViewModel.IsMenuVisible = Visibility.Collapsed;
      }
      else if (DICommon.DIConfig.DIConfigInstance.DbConfig == null || string.IsNullOrEmpty(DICommon.DIConfig.DIConfigInstance.DbConfig.ServerName) || string.IsNullOrEmpty(DICommon.DIConfig.DIConfigInstance.DbConfig.Database))
      {
        this.leftmenuViewModel.DoUpdateConfigurationLayoutCommand("Views/Pages/Config/ParametersDatabase.xaml");
        this.leftmenuViewModel.IsMenuVisible = Visibility.Collapsed;
      }
      else
      {
        this.mainFrame.NavigationService.Navigate(new Uri(@"Views/Pages/Home.xaml", UriKind.RelativeOrAbsolute));
        // Home is the page now shown, so its menu entry is disabled.
        this.leftmenuViewModel.IsHomeEnabled = false;
      }
    }
    #endregion

    #region BUTTONS
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void RestoreMaximiseButton_Click(object sender, RoutedEventArgs e)
    {
      // The caption names the action of the next click: after maximizing, the button reads
      // Restore.
      if (this.WindowState == WindowState.Normal)
      {
        this.WindowState = WindowState.Maximized;
        this.buttonRestore.Content = RestoreButtonCaptions.Restore;
      }
      else
      {
        this.WindowState = WindowState.Normal;
        this.buttonRestore.Content = RestoreButtonCaptions.Maximize;
      }
    }

    private void MinimizeButton_Click(object sender, RoutedEventArgs e)
    {
      this.WindowState = WindowState.Minimized;
    }

    #endregion

    #region LEFT-MENU

    /// <summary>
    /// Event fired after loading a page in the menu.
    /// Navigate to the corresponding page.
    /// </summary>
    private void leftMenu_LoadPageEvent(object sender, LoadPageEventArgs e)
    {
      try
      {
        // The paths are compared as exact strings, so choosing the entry for the page already
        // shown does nothing.
        if (this.mainFrame.CurrentSource == null || !this.mainFrame.CurrentSource.OriginalString.Equals(e.PagePath))
        {
          MessageBoxResult result = MessageBoxResult.Yes;
          // Only when leaving the wizard's main screen is the user asked; both No and Cancel keep
          // the wizard open.
          if (this.mainFrame.CurrentSource != null && this.mainFrame.CurrentSource.OriginalString.Equals(@"Views/Pages/Wizard/MainScreen.xaml"))
          {
            result = MessageBox.Show(Resource.DataImporter_ExitWizardQuestion, Resource.DataImporterUI_MessageBoxTitleConfirmation, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
          }

          if (result == MessageBoxResult.Yes)
          {
              Navigate(e);
          }
        }
      }
      catch (Exception ex)
      {
        // Navigation errors are only logged, with an empty message, and the user is not told.
        LogManager.Error("", this.GetType(), ex);
      }
    }

    private void Navigate(LoadPageEventArgs e, string tabDestination = null)
    {
      // The path is turned into a relative-or-absolute URI, the same string form that
      // leftMenu_LoadPageEvent compares against CurrentSource.
      this.mainFrame.NavigationService.Navigate(new Uri(@e.PagePath, UriKind.RelativeOrAbsolute));
    }
    #endregion
  }
}
