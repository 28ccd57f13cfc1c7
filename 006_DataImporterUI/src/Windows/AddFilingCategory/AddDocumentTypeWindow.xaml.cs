/*
 * Builds a two-pane window. One pane is the add-document-type form, whose view model gets the
 * model name, its metadata and this window. The other is a folder explorer seeded with one root
 * folder.
 */
using DataImporterDAO;
using DataImporterUI.ViewModels.AddFilingCategory;
using DataImporterUI.ViewModels.Wizard;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace DataImporterUI.Windows.AddFilingCategory
{
  /// <summary>
  /// Interaction logic for AddDocumentTypeWindow.xaml
  /// </summary>
  public partial class AddDocumentTypeWindow : Window
  {
    #region Constants
    private const string idFolderRoot = "1";
    private const string nameFolderRoot = "Open Bee";
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="AddDocumentTypeWindow"/> class.
    /// </summary>
    public AddDocumentTypeWindow(string modelName, ObservableCollection<ModelMetadata> modelMetadatas)
    {
      this.InitializeComponent();
      this.uctAddDocumentType.DataContext = new AddDocumentTypeViewModel(modelName, modelMetadatas, this);
      List<FolderPortal> listRootFolder = new List<FolderPortal>();
      listRootFolder.Add(new FolderPortal(idFolderRoot, nameFolderRoot));
      this.uctExploreDMS.DataContext = new RootFolderViewModel(listRootFolder);
    }

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The check is an exact equality, so only a width of 500 collapses the tree column; any
      // other width, smaller or larger, shows it at 250.
      if (this.Width == 500)
      {
        this.ColumnTreeview.Width = new GridLength(0);
      }
      else
      {
        this.ColumnTreeview.Width = new GridLength(250);
      }
    }
  }
}
