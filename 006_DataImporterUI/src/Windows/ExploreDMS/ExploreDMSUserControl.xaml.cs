/*
 * Tree view for browsing document-management folders and returning the chosen one. When a node
 * expands, the control shows a wait cursor until that node's child containers exist. The save
 * handler walks from the selected node up through its parents to build a slash-separated path. It
 * then sends the folder id and path through the default messenger with the token
 * "SelectedRootFolder".
 */
using DataImporterDAO;
using DataImporterUI.ViewModels.AddFilingCategory;
using DICommon;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DataImporterUI.Windows.ExploreDMS
{
    public partial class ExploreDMSUserControl : UserControl
    {
        public ExploreDMSUserControl()
        {
            InitializeComponent();
            // Registering on the tree itself catches the Expanded event bubbling up from every
            // item, including items created later.
            treeViewExplore.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(this.TreeViewItemExpanded));
        }

        private void TreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem sourceItem = e.OriginalSource as TreeViewItem;
                sourceItem.IsSelected = true;
                if (sourceItem != null && sourceItem.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    // The handler unsubscribes itself inside its own body, so it has to be
                    // declared before it is assigned.
                    EventHandler itemsGenerated = null;
                    itemsGenerated = delegate (object o, EventArgs args)
                    {
                        if ((o as ItemContainerGenerator).Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                        {
                            (o as ItemContainerGenerator).StatusChanged -= itemsGenerated;
                            // Restoring the arrow at DataBind priority queues it behind the
                            // pending binding work for the new children.
                            sourceItem.Dispatcher.BeginInvoke(
                                DispatcherPriority.DataBind,
                                new System.Threading.ThreadStart(
                                    delegate
                                    {
                                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                                    }
                                )
                            );
                        }
                    };
                    sourceItem.ItemContainerGenerator.StatusChanged += itemsGenerated;
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                }
                // Handled stops the Expanded event from bubbling further, so each expansion is
                // processed once.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Empty, this.GetType(), ex);
            }
        }

        private void saveDMSExplore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string foldeDMSPath = string.Empty;

                TreeViewItemViewModel parent = (TreeViewItemViewModel)(treeViewExplore.SelectedItem);
                string idFolderDMS = ((FolderViewModel)parent).FolderId;

                List<string> listParentName = new List<string>();
                // The list is filled from the nearest parent upward: selecting C under root R, A,
                // B gives [B, A, R].
                while (parent.Parent != null)
                {
                    listParentName.Add(((FolderViewModel)parent.Parent).FolderName);
                    parent = parent.Parent;
                }

                if (listParentName.Count > 0)
                {
                    foldeDMSPath = "";
                    // Starting at Count-2 leaves out the root entry; for [B, A, R] this gives
                    // "A/B/", and adding the selection gives "A/B/C/". A node right under the root
                    // gives just "C/", and the root itself keeps an empty path.
                    for (int i = listParentName.Count - 2; i >= 0; i--)
                        foldeDMSPath += listParentName[i] + "/";

                    foldeDMSPath = foldeDMSPath + ((FolderViewModel)treeViewExplore.SelectedItem).FolderName + "/";
                }

                FolderPortal selectedFolder = new FolderPortal(idFolderDMS, foldeDMSPath);

                // The token "SelectedRootFolder" picks out this message, so only recipients
                // registered with that token receive the folder.
                Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage<FolderPortal>(selectedFolder, "SelectedRootFolder"));
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Empty, this.GetType(), ex);
            }
        }

        /// <summary>
        /// Selecting the first node once loading finishes gives the save button a selection from
        /// the start.
        /// </summary>
        private void treeViewExplore_Loaded(object sender, RoutedEventArgs e)
        {
            // Select first node 
            ((TreeViewItemViewModel)treeViewExplore.Items[0]).IsSelected = true;
        }
    }
}
