/*
 * Backs a dialog that defines a document type on the DMS from a model's metadata. The user builds
 * a folder naming and a document naming from "<Name>" placeholders picked in context menus, and
 * each edit is cleaned of illegal characters. A root folder can be picked in a widened window, and
 * the selection and busy-state updates both arrive through the MvvmLight Messenger. Creation runs
 * two chained background workers: the first adds the document type with a folder tree built from
 * the chosen folder id and the folder naming. Only its success starts the second, which adds the
 * metadata fields, refreshes filing categories and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DICommon;
using DICommon.DMS;
using DICommon.Resources;
using DataImporterUI.ViewModels.Wizard;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using SyviRioApi.Common.Serialisation;
using SyviRioApi.WSRestV2Response.DocumentTypes;

namespace DataImporterUI.ViewModels.AddFilingCategory
{
    public class AddDocumentTypeViewModel : ViewModelBase, System.ComponentModel.INotifyPropertyChanged
    {

        private Window _window;
        private string _modelName;
        private ObservableCollection<ModelMetadata> _metadatas;

        public enum NamingType
        {
            FolderNaming = 0,
            DocumentNaming = 1
        }

        /// <summary>
        /// Marks a successful result of the metadata worker; its completion handler recognises
        /// success by this prefix and strips it to recover the new id.
        /// </summary>
        private const string prefixFilingCategory = "FCID=";

        /// <summary>
        /// Folder id put into the grammar tree when no root folder has been selected; replaced when
        /// a SelectedRootFolder message carries a folder.
        /// </summary>
        private string _folderId = "1";

        private string _folderNaming;
        private string _documentNaming;
        private ContextMenu _folderNamingContextMenu;
        private ContextMenu _documentNamingContextMenu;


        /// <summary>
        /// Set to false by DoBrowseCommand and back to true only when a non-null folder is
        /// selected, so Browse stays disabled while the picker is open.
        /// </summary>
        private bool _canBrowse = true;
        private string _message;
        private RootFolderViewModel _rootFolderViewModel;

        /// <summary>
        /// Keys are the format codes appended to date placeholders, which TextChangedNaming masks
        /// and restores; values are localized descriptions shown as tooltips on the menu items.
        /// </summary>
        private Dictionary<String, String> dateFormats = new Dictionary<String, String>() {
                { "Y-m-d", string.Format("{0} {1} {2}", Resource.DateImporter_DateFormat_Year, Resource.DateImporter_DateFormat_Month, Resource.DateImporter_DateFormat_Day) },
                { "d-m-Y", string.Format("{0} {1} {2}", Resource.DateImporter_DateFormat_Day, Resource.DateImporter_DateFormat_Month, Resource.DateImporter_DateFormat_Year)},
                { "m-d-Y", string.Format("{0} {1} {2}", Resource.DateImporter_DateFormat_Month, Resource.DateImporter_DateFormat_Day, Resource.DateImporter_DateFormat_Year)},
                { "Y", Resource.DateImporter_DateFormat_Year },
                { "m", Resource.DateImporter_DateFormat_Month },
                { "d", Resource.DateImporter_DateFormat_Day}
            };


        /// <summary>
        /// The metadata collection is kept by reference, so the menus and the text cleaning always
        /// read its current contents.
        /// </summary>
        public AddDocumentTypeViewModel(string modelName, ObservableCollection<ModelMetadata> modelMetadatas, Window window)
        {
            _window = window;
            _metadatas = modelMetadatas;
            _modelName = modelName;

            BrowseCommand = new RelayCommand(DoBrowseCommand, CanBrowseCommand);
            AddDocumentTypeCommand = new RelayCommand(DoAddDocumentTypeCommand, CanAddDocumentTypeCommand);
            TextChangedCommandFolderNaming = new RelayCommand<TextBox>(TextChangedNaming);
            TextChangedCommandDocumentNaming = new RelayCommand<TextBox>(TextChangedDocumentNaming);

            // Loader messages are sent with this class as target type, so this registration is how
            // the worker handlers below show and hide the loader.
            Messenger.Default.Register<LoaderMessage>(this, UpdateLoader);

            Messenger.Default.Register<NotificationMessage<FolderPortal>>(this, (message) =>
            {
                switch (message.Notification)
                {
                    case "SelectedRootFolder":
                        // NotificationMessage<T> derives from GenericMessage<T>, so this cast
                        // exposes the selected folder as Content.
                        var folder = ((GenericMessage<FolderPortal>)message).Content;
                        if (folder != null)
                        {
                            _folderId = folder.FolderId;
                            RootFolder = "/" + folder.FolderName;
                            _canBrowse = true;
                        }

                        // Runs even when the folder is null and collapses the width
                        // DoBrowseCommand added; 500 is also the exact width DoBrowseCommand
                        // checks for.
                        _window.Width = 500;
                        break;
                }
            });
        }

        #region Properties

        private string _rootFolder = "/";
        public string RootFolder
        {
            get => _rootFolder;
            // The change notification is raised even when the value is unchanged; the other naming
            // setters behave the same way.
            set
            {
                if (_rootFolder != value)
                {
                    _rootFolder = value;
                }

                OnPropertyChanged("RootFolder");
            }
        }

        public string FolderNaming
        {
            get => _folderNaming;
            set
            {
                if (_folderNaming != value)
                {
                    _folderNaming = value;
                }

                OnPropertyChanged("FolderNaming");
            }
        }
        public string DocumentNaming
        {
            get => _documentNaming;
            set
            {
                if (_documentNaming != value)
                {
                    _documentNaming = value;
                }

                OnPropertyChanged("DocumentNaming");
            }
        }

        public ContextMenu FolderNamingContextMenu
        {
            get
            {
                // Builds a new menu from the current metadata on every read, each with freshly
                // attached click handlers.
                return AddNamingContextMenu(NamingType.FolderNaming);
            }
            set
            {
                _folderNamingContextMenu = value;
                OnPropertyChanged("FolderNamingContextMenu");
            }
        }

        public ContextMenu DocumentNamingContextMenu
        {
            get
            {
                return AddNamingContextMenu(NamingType.DocumentNaming);
            }
            set
            {
                _documentNamingContextMenu = value;
                OnPropertyChanged("DocumentNamingContextMenu");
            }
        }

        private Visibility _loaderVisibility = Visibility.Collapsed;
        public Visibility LoaderVisibility
        {
            get => _loaderVisibility;
            set
            {
                _loaderVisibility = value;
                OnPropertyChanged("LoaderVisibility");
            }
        }
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }
        #endregion

        private void DocumentNamingItemClick(object sender, RoutedEventArgs e)
        {
            // The sender is a TextBlock because this handler is only attached in
            // AddTextBlockToContextMenu; its full "<...>" text is appended at the end of the
            // naming, not at the caret.
            string text = ((TextBlock)sender).Text.ToString();
            DocumentNaming += text;
        }

        /// <summary>
        /// Example: a date metadata "Invoice" yields six items, "&lt;Invoice  &lt;Y-m-d&gt;&gt;"
        /// through "&lt;Invoice  &lt;d&gt;&gt;", while a text metadata "Client" yields one item,
        /// "&lt;Client&gt;".
        /// </summary>
        private ContextMenu AddNamingContextMenu(NamingType type)
        {
            ContextMenu ctxMenu = new ContextMenu();
            foreach (ModelMetadata meta in _metadatas)
            {
                // A metadata with no setting is not a date, so it falls to the single plain item.
                if (meta?.MetadataSetting?.Type == MetadataTypeEnum.date)
                {
                    foreach (KeyValuePair<string, string> entry in dateFormats)
                    {
                        ctxMenu.Items.Add(AddTextBlockToContextMenu(string.Format("{0}  <{1}>", meta.Name, entry.Key), type, entry.Value));
                    }
                }
                else
                {
                    ctxMenu.Items.Add(AddTextBlockToContextMenu(meta.Name, type));
                }
            }
            return ctxMenu;
        }

        private TextBlock AddTextBlockToContextMenu(string name, NamingType type, string tooltip = "")
        {
            TextBlock txtToAdd = new TextBlock();
            txtToAdd.Text = "<" + name + ">";

            if (type == NamingType.DocumentNaming)
            {
                txtToAdd.MouseUp += DocumentNamingItemClick;
            }
            else
            {
                txtToAdd.MouseUp += FolderNamingItemClick;
            }

            // Only the date items pass a tooltip; the empty default skips it.
            if (!string.IsNullOrEmpty(tooltip))
            {
                ToolTip t = new ToolTip();
                t.Content = tooltip;
                t.PlacementTarget = txtToAdd;
                t.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                txtToAdd.ToolTip = t;
            }

            return txtToAdd;
        }

        private void FolderNamingItemClick(object sender, RoutedEventArgs e)
        {
            string text = ((TextBlock)sender).Text.ToString();
            FolderNaming += text;
        }
        /// <summary>
        /// Update UI loader
        /// </summary>
        private void UpdateLoader(LoaderMessage loaderMessage)
        {
            // The update is queued on the dispatcher of the calling thread rather than run inline.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                // A null message or IsBusy false hides the loader and leaves the previous Message
                // text in place.
                if (loaderMessage != null && loaderMessage.IsBusy)
                {
                    LoaderVisibility = Visibility.Visible;
                    Message = loaderMessage.Message;
                }
                else
                {
                    LoaderVisibility = Visibility.Collapsed;
                }
            }), new object[0]);
        }

        public RelayCommand BrowseCommand { get; set; }


        /// <summary>
        /// Widen the window so the user can select a root folder
        /// </summary>
        public void DoBrowseCommand()
        {
            try
            {
                // Widens only from exactly 500, so repeated clicks do not keep growing the window;
                // the extra 250 is removed when a folder is selected or creation starts.
                if (_window.Width == 500)
                    _window.Width += 250;
                _canBrowse = false;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Indicate if the user can select a root folder
        /// </summary>
        /// <returns>True if the user can select a root folder, else false</returns>
        public bool CanBrowseCommand()
        {
            return _canBrowse;
        }

        public RootFolderViewModel RootFolderViewModel
        {
            get => _rootFolderViewModel;
            set
            {
                _rootFolderViewModel = value;
                OnPropertyChanged("RootFolderViewModel");
            }
        }


        public RelayCommand<TextBox> TextChangedCommandFolderNaming { get; set; }

        /// <summary>
        /// Folder naming box. It applies the folder rules, so '/' is kept. Because
        /// '&lt;' and '&gt;' count as illegal, placeholders are first masked with '#' and restored
        /// after cleaning. The full "&lt;Name&gt;" must be replaced before the bare "&lt;Name";
        /// otherwise the closing '&gt;' would be stripped. For example, "&lt;Client&gt;/a?b"
        /// becomes "&lt;Client&gt;/ab".
        /// </summary>
        private void TextChangedNaming(TextBox text)
        {
            try
            {
                if (text != null)
                {
                    // Single pass, so "///" becomes "//". Example: "/a///" becomes "/a//", then
                    // "a//" after the leading slash is removed, then "a/" after the trailing check
                    // below.
                    text.Text = text.Text.Replace("//", "/");
                    if (text.Text.StartsWith("/"))
                    {
                        text.Text = text.Text.Remove(0, 1);
                    }
                    if (text.Text.EndsWith("//"))
                    {
                        text.Text = text.Text.Remove(text.Text.Length - 1, 1);
                    }
                    string newText = text.Text;
                    foreach (ModelMetadata meta in _metadatas)
                    {
                        newText = newText.Replace("<" + meta.Name + ">", "#" + meta.Name + "#");
                        newText = newText.Replace("<" + meta.Name, "#" + meta.Name);
                    }
                    foreach (KeyValuePair<string, string> entry in dateFormats)
                    {
                        // A date placeholder such as "<Invoice  <Y-m-d>>" has become "#Invoice
                        // <Y-m-d>>" in the loop above, and here becomes "#Invoice  #Y-m-d##", with
                        // no angle brackets left to strip.
                        newText = newText.Replace(String.Format("<{0}>>", entry.Key), string.Format("#{0}##", entry.Key));
                    }
                    // The folder rules keep '/' so the naming can describe a subfolder path.
                    newText = ReplaceIllegalChar(true, newText, "");
                    foreach (ModelMetadata meta in _metadatas)
                    {
                        // The full "#Name#" must be restored first; otherwise the bare "#Name"
                        // would match it and leave a stray trailing '#'.
                        newText = newText.Replace("#" + meta.Name + "#", "<" + meta.Name + ">");
                        newText = newText.Replace("#" + meta.Name, "<" + meta.Name);
                    }
                    foreach (KeyValuePair<string, string> entry in dateFormats)
                    {
                        // Completes the date example: "#Invoice  <Y-m-d>>" after the loop above
                        // becomes "<Invoice  <Y-m-d>>" again.
                        newText = newText.Replace(string.Format("#{0}##", entry.Key), string.Format("<{0}>>", entry.Key));
                    }
                    text.Text = newText;
                    // Puts the caret back at the end after Text is reassigned, so typing continues
                    // after the cleaned text.
                    text.CaretIndex = text.Text.Length;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the box keeps whatever text was last assigned.
                LogManager.Error(String.Empty, GetType(), ex);
            }
        }

        public RelayCommand<TextBox> TextChangedCommandDocumentNaming { get; set; }

        private void TextChangedDocumentNaming(TextBox text)
        {
            try
            {
                if (text != null)
                {
                    string newText = text.Text;
                    foreach (ModelMetadata meta in _metadatas)
                    {
                        // Only the exact "<Name>" form is masked here, so any other '<' or '>' is
                        // removed, along with '/', which the document rules also remove. Example:
                        // "<Client>/a?b" becomes "<Client>ab".
                        newText = newText.Replace("<" + meta.Name + ">", "#" + meta.Name + "#");
                    }
                    newText = ReplaceIllegalChar(false, newText, "");
                    foreach (ModelMetadata meta in _metadatas)
                    {
                        newText = newText.Replace("#" + meta.Name + "#", "<" + meta.Name + ">");
                    }
                    text.Text = newText;
                    text.CaretIndex = text.Text.Length;
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(String.Empty, GetType(), ex);
            }
        }
        /// <summary>
        /// Create the document type
        /// </summary>
        public RelayCommand AddDocumentTypeCommand { get; set; }
        /// <summary>
        /// Create the document type and its metadatas on the DMS
        /// </summary>
        public void DoAddDocumentTypeCommand()
        {
            DocumentTypeObject addedFC = null;
            try
            {
                // Collapses any width added by Browse before the work starts.
                _window.Width = 500;

                Messenger.Default.Send<LoaderMessage, AddDocumentTypeViewModel>(new LoaderMessage { IsBusy = true, Message = Resource.DataImporter_AddFC_PleaseWait });

                BackgroundWorker bgw = new BackgroundWorker();

                // This worker is started only from the first worker's completion handler, so its
                // handlers attached below must be in place before that handler runs.
                BackgroundWorker addMetadatas = new BackgroundWorker();

                bgw.DoWork += (senderBgw, eBgw) =>
                {
                    try
                    {
                        //Create a document type on DMS host
                        Grammar grammar = new Grammar();

                        grammar.name = DocumentNaming;

                        // Example: folder id "42" and folder naming "<Client>/<Year>" give
                        // "idFolder<42>/<Client>/<Year>".
                        grammar.tree = "idFolder<"+_folderId+">/"+FolderNaming;

                        eBgw.Result = DMSHelper.AddDocumentType(DIConfig.DIConfigInstance, _modelName, grammar, "1");
                    }
                    catch (Exception ex)
                    {
                        // Storing the exception as Result makes the completion handler's type
                        // check fail, so the user sees the error box.
                        eBgw.Result = ex;
                        LogManager.Error(String.Empty, GetType(), ex);
                        Messenger.Default.Send<LoaderMessage, AddDocumentTypeViewModel>(new LoaderMessage { IsBusy = false, Message = String.Empty });
                    }
                };

                bgw.RunWorkerCompleted += (senderBgw, eBgw) =>
                {
                    try
                    {
                        // Exact type comparison: null, an exception or any other type goes to the
                        // error branch.
                        if (eBgw.Result != null && eBgw.Result.GetType() == typeof(DocumentTypeObject))
                        {
                            addedFC = (DocumentTypeObject)eBgw.Result;

                            // The created type is kept in addedFC for the metadata worker to read.
                            addMetadatas.RunWorkerAsync();
                        }
                        else
                        {
                            MessageBox.Show(Resource.DataImporter_ErrorAddingFilingCategory, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            Messenger.Default.Send<LoaderMessage, AddDocumentTypeViewModel>(new LoaderMessage { IsBusy = false, Message = String.Empty });
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Error(String.Empty, this.GetType(), ex);
                        Messenger.Default.Send<LoaderMessage, AddDocumentTypeViewModel>(new LoaderMessage { IsBusy = false, Message = String.Empty });
                    }
                };

                bgw.RunWorkerAsync();

                addMetadatas.DoWork += (senderBg, eBg) =>
                {
                    try
                    {
                        foreach (var metadata in _metadatas)
                        {
                            // Metadata is added only while the returned document type lists no
                            // metadata; otherwise the loop adds nothing and the result is still
                            // reported as success.
                            if ((null != addedFC) && ((!addedFC.metadatas.Any())))
                            {
                                // Text metadata, metadata without a setting and any unlisted type
                                // all map to SimpleText.
                                DMSType type = DMSType.SimpleText;
                                switch (metadata.MetadataSetting?.Type)
                                {
                                    case MetadataTypeEnum.number:
                                        type = DMSType.Integer;
                                        break;
                                    case MetadataTypeEnum.date:
                                        type = DMSType.Date;
                                        break;
                                    case MetadataTypeEnum.list:
                                        type = DMSType.ListOfValues;
                                        break;
                                }

                                DMSHelper.AddDocumentTypeMetadata(DIConfig.DIConfigInstance, metadata.Name, type, addedFC.id);
                            }
                        }
                        // Example: id "17" gives "FCID=17".
                        eBg.Result = prefixFilingCategory + addedFC.id;
                    }
                    catch (Exception ex)
                    {
                        eBg.Result = ex;
                        LogManager.Error(String.Empty, this.GetType(), ex);
                        Messenger.Default.Send<LoaderMessage, AddDocumentTypeViewModel>(new LoaderMessage { IsBusy = false, Message = String.Empty });
                    }
                };

                addMetadatas.RunWorkerCompleted += (senderBgw, eBgw) =>
                {
                    try
                    {
                        // A stored exception's string does not begin with the prefix, so it lands
                        // in the error branch.
                        if (eBgw.Result != null && (!eBgw.Result.ToString().StartsWith(prefixFilingCategory)))
                        {
                            MessageBox.Show(Resource.DataImporter_ErrorAddingFilingCategory, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            Messenger.Default.Send<LoaderMessage, AddDocumentTypeViewModel>(new LoaderMessage { IsBusy = false, Message = String.Empty });
                        }
                        else
                        {
                            // The bare id is sent as the content of a RefreshFilingCategories
                            // notification for other listeners.
                            string fcId = eBgw.Result.ToString().Replace(prefixFilingCategory, string.Empty);
                            Messenger.Default.Send(new NotificationMessage<object>(fcId, "RefreshFilingCategories"));
                            MessageBox.Show(Resource.DataImporter_AddFC_SuccessfullyCreated, Resource.DataImporter_MessageBoxTitleInformation, MessageBoxButton.OK, MessageBoxImage.Information);
                            // The window closes before the final loader message is sent.
                            _window.Close();
                            Messenger.Default.Send<LoaderMessage, AddDocumentTypeViewModel>(new LoaderMessage { IsBusy = false, Message = String.Empty });
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Error(String.Empty, GetType(), ex);
                        Messenger.Default.Send<LoaderMessage, AddDocumentTypeViewModel>(new LoaderMessage { IsBusy = false, Message = String.Empty });
                    }
                };
            }
            catch (Exception ex)
            {
                LogManager.Error(String.Empty, typeof(AddDocumentTypeViewModel), ex);
            }
        }

        /// <summary>
        /// Indicate if the document type can be created
        /// </summary>
        /// <returns>True if both namings are filled, else false</returns>
        public bool CanAddDocumentTypeCommand()
        {
            // Both namings must be non-empty; the root folder is optional because _folderId has a
            // default.
            return !String.IsNullOrEmpty(FolderNaming) && !String.IsNullOrEmpty(DocumentNaming);
        }

        /// <summary>
        /// Because the class lists INotifyPropertyChanged again and declares its own event,
        /// interface subscribers such as WPF bindings attach to this event, which OnPropertyChanged
        /// raises, rather than to the base class event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The list is built by splitting on 's' and gives the eight characters " : | ? \ &gt; &lt;
        /// * for folders, with '/' added for documents. Each occurrence is replaced by toReplace. A
        /// null name makes every check throw, so each error is logged and null is returned.
        /// </summary>
        public static string ReplaceIllegalChar(bool checkFolderNaming, string name, string toReplace)
        {
            string[] illegals = (checkFolderNaming) ? "\"s:s|s?s\\s>s<s*".Split('s') : "\"s:s|s?s\\s>s<s*s/".Split('s');
            for (int i = 0; i < illegals.Length; i++)
            {
                try
                {
                    // The IndexOf check only skips Replace when the character is absent; the
                    // result is the same either way.
                    if (name.IndexOf(illegals[i]) >= 0)
                    {
                        name = name.Replace(illegals[i], toReplace);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Error(String.Empty, typeof(AddDocumentTypeViewModel), ex);
                }
            }
            return name;
        }
    }
}
