/*
 * Window that opens the folder explorer seeded with one fixed root folder, from which the user
 * browses down and picks a target folder.
 */
using DataImporterDAO;
using DataImporterUI.ViewModels.AddFilingCategory;
using System.Collections.Generic;
using System.Windows;

namespace DataImporterUI.Windows.ExploreDMS
{
    public partial class ExploreDMSUserWindow : Window
    {
        /// <summary>
        /// The root's id and display name are fixed and are passed as the single entry of the
        /// folder list.
        /// </summary>
        private const string idFolderRoot = "1";
        private const string nameFolderRoot = "Open Bee";

        public ExploreDMSUserWindow()
        {
            InitializeComponent();

            // Explorer root folder
            List<FolderPortal> listFolders = new List<FolderPortal>() { new FolderPortal(idFolderRoot, nameFolderRoot) };
            // The view model goes on the embedded explorer control, which builds its tree from
            // this single root.
            uctExploreDMS.DataContext = new RootFolderViewModel(listFolders);
        }
    }
}
