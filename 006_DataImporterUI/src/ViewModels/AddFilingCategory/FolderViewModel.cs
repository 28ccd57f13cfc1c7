/*
 * Presents one DMS folder as a node of a folder tree and exposes the wrapped folder's name and id.
 * When the base tree item asks for children, it fetches the subfolders of that id from the DMS and
 * adds a child node for each, with this node as parent.
 */
using System;

using DataImporterDAO;
using DICommon;
using DICommon.DMS;

namespace DataImporterUI.ViewModels.AddFilingCategory
{
    public class FolderViewModel : TreeViewItemViewModel
    {
        private readonly FolderPortal _folder;

        public FolderViewModel(FolderPortal folder, FolderViewModel parentFolder)
            : base(parentFolder, true)
        {
            _folder = folder;
        }

        public string FolderName { get { return _folder.FolderName; } }

        public string FolderId { get { return _folder.FolderId; } }

        protected override void LoadChildren()
        {
            try
            {
                foreach (SyviRioApi.Common.Serialisation.Folder childFolder in DMSHelper.GetFoldersFromParentFolder(DIConfig.DIConfigInstance, this.FolderId))
                {
                    Children.Add(new FolderViewModel(new FolderPortal(childFolder.folder.idFolder, childFolder.folder.name), this));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, and any children added before the failure stay
                // in the list.
                LogManager.Error("An error occurred while loading children", GetType(), ex);
            }
        }
    }
}
