using System.Windows.Forms;

namespace DataImporterUI.Helper
{
    /// <summary>
    /// Message box for long texts, such as the list of documents that failed: the Windows Forms
    /// box wraps and sizes itself to the text.
    /// </summary>
    public static class CustomMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
