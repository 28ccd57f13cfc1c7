/*
 * Holds the top level of the folder tree: each given FolderPortal is wrapped in a FolderViewModel
 * with no parent, and the list is exposed read-only, so the set of roots is fixed at construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataImporterDAO;
using GalaSoft.MvvmLight;

namespace DataImporterUI.ViewModels.AddFilingCategory
{
    public class RootFolderViewModel : ViewModelBase
    {
        private readonly ReadOnlyCollection<FolderViewModel> _folders;

        public RootFolderViewModel(List<FolderPortal> folders)
        {
            _folders = new ReadOnlyCollection<FolderViewModel>(folders.Select(folder => (new FolderViewModel(folder, null))).ToList());
        }

        public ReadOnlyCollection<FolderViewModel> Folders
        {
            get { return _folders; }
        }
    }
}
