/*
 * Shows the history of one import in a window of its own. The history control gets a
 * HistoryViewModel built from the import ID, and the window has its own close, minimize and
 * maximize/restore buttons.
 */
using System.Windows;
using DICommon.Resources;

namespace DataImporterUI.Windows
{
  /// <summary>
  /// Interaction logic for ImportDetailsWindow.xaml.
  /// </summary>
  public partial class ImportDetailsWindow : Window
  {
    #region CONSTRUCTORS

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportDetailsWindow"/> class.
    /// </summary>
    public ImportDetailsWindow(int importID)
    {
      this.InitializeComponent();

      // The title comes from the resource strings, so it follows the language set at startup.
      this.Title = Resource.DataImporterUI_Window_DetailsTitle;

      // Initializes view model for user control.
      this.uctHistory.DataContext = new HistoryViewModel(importID);
    }

    #endregion CONSTRUCTORS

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

    #endregion BUTTONS
  }
}
