/*
 * Modal text prompt: Prompt shows the dialog filled with the default value, then returns the text
 * typed on OK, or null when the dialog is cancelled or closed.
 */
using DICommon.Resources;
using System.Windows;

namespace DataImporterUI.Windows
{
  /// <summary>
  /// Interaction logic for PromptDialog.xaml
  /// </summary>
  public partial class PromptDialog : Window
  {
    public PromptDialog(string title, string defaultValue = "")
    {
      this.InitializeComponent();
      this.Title = title;
      this.txtResponse.Text = defaultValue;
    }

    public static string Prompt(string title, string defaultValue = "")
    {
      PromptDialog dialog = new PromptDialog(title, defaultValue);
      dialog.ShowDialog();
      if (dialog.DialogResult == true)
      {
        return dialog.ResponseText;
      }
      else
      {
        return null;
      }
    }

    public string ResponseText
    {
      get { return this.txtResponse.Text; }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      // DialogResult is left unset here, so after the modal close it is false and Prompt returns
      // null.
      this.Close();
    }
  }
}
