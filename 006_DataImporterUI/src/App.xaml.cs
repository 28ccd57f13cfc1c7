/*
 * Checks the configuration files and sets the language first, then shuts the application down if
 * another instance is already running, before the normal WPF startup.
 */
using System.Windows;
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using DataImporterUI.Helper;

namespace DataImporterUI
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    protected override void OnStartup(StartupEventArgs e)
    {
      DIUtility.CheckConfigurationFiles();
      DIUtility.SetLanguage();

      if (SingleInstance.AlreadyRunning())
      {
        Current.Shutdown();
      }

      base.OnStartup(e);
    }
  }
}
