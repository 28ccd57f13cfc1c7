/*
 * Drives the mapping step of the import wizard, where each model metadata is paired with a
 * metadata of the portal document type the user picks. A "LoadMappingData" message starts a
 * BackgroundWorker that fetches or reuses the document types and fills the type list on the UI
 * thread. It also rebuilds ModelMetadatas from the metadata step. Choosing a type runs the
 * SelectedPortalDocumentType setter, which builds one drop-down list per model metadata and can
 * restore earlier choices through FillPortalIndex. ListPortalIndexModel and ModelMetadatas are
 * matched by position. The Previous and Next buttons copy the choices into mappingConfiguration,
 * and Next also validates them before moving to the folder tab.
 */
using DataImporterDAO;
using static DataImporterDAO.DIEnum;
using DataImporterUI.Pages.Wizard;
using DataImporterUI.Windows.AddFilingCategory;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using SyviRioApi.WSRestV2Response.DocumentTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// ViewModel pour la vue MappingUC.xaml
    /// </summary>
    public class MappingUCViewModel : PropertyChangedClass
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public MappingUCViewModel()
        {
            // Previous and the selection-change command take an argument from the view (the
            // window, or the SelectionChangedEventArgs); refresh and add take none.
            ButtonPreviousCommand = new RelayCommand<object>(DoButtonPrevious);
            RefreshDocTypesCommand = new RelayCommand(DoRefreshDocTypes);
            AddDocTypesCommand = new RelayCommand(DoAddDocTypesCommand);
            DisableSelectedIndexPortalCommand = new RelayCommand<object>(DoDisableSelectedIndexPortalCommand);
            // Removing each handler before adding it keeps exactly one subscription; on this newly
            // created worker the removal finds nothing.
            bkgListPortalDocTypes.DoWork -= ListPortalDocTypes_DoWork;
            bkgListPortalDocTypes.DoWork += ListPortalDocTypes_DoWork;
            bkgListPortalDocTypes.RunWorkerCompleted -= ListPortalDocTypes_RunWorkerCompleted;
            bkgListPortalDocTypes.RunWorkerCompleted += ListPortalDocTypes_RunWorkerCompleted;
            // Only the "LoadMappingData" notification is handled; any other notification string is
            // ignored.
            Messenger.Default.Register<NotificationMessage>(this, (message) =>
            {
                switch (message.Notification)
                {
                    case "LoadMappingData":
                        LoadMappingData();
                        break;
                }
            });
            // Sent with the id of a filing category that has just been added; the list is reloaded
            // from the DMS and that category is then selected.
            Messenger.Default.Register<NotificationMessage<object>>(this, (message) =>
            {
                switch (message.Notification)
                {
                    case "RefreshFilingCategories":
                        // A content of "42" sets idFilingCategoryToSelect to 42. Null or
                        // non-numeric content makes TryParse write 0, so the reload then selects
                        // no category. The id is cleared in ListPortalDocTypes_DoWork once it has
                        // been used.
                        int.TryParse(Convert.ToString(message.Content), out idFilingCategoryToSelect);
                        DoRefreshDocTypes();
                        break;
                }
            });
        }

        /// <summary>
        /// Document types
        /// </summary>
        private List<DocumentType> docTypes = null;

        /// <summary>
        /// Liste des types dans le portail DocBase
        /// </summary>
        public ObservableCollection<PortalDocTypeModel> PortalDocumentTypes { get; set; } = new ObservableCollection<PortalDocTypeModel>();

        /// <summary>
        /// Liste des modèles de types dans le portail DocBase
        /// </summary>
        public ObservableCollection<ModelMetadata> ModelMetadatas { get; } = new ObservableCollection<ModelMetadata>();

        /// <summary>
        /// Configuration du mapping
        /// </summary>
        public MappingConfiguration mappingConfiguration;

        /// <summary>
        /// Indicateur si on est sur le bouton refresh doc types
        /// </summary>
        private bool refreshClick = false;

        /// <summary>
        /// Indicateur de chargement de la configuration
        /// </summary>
        private bool isConfigLoaded = false;

        /// <summary>
        /// Id filing category sélectionné
        /// </summary>
        private int idFilingCategoryToSelect = 0;

        /// <summary>
        /// Backing field for ModelName, which is passed to the add-document-type dialog.
        /// </summary>
        private string _modelName;

        /// <summary>
        /// Nom de la catégorie de classement
        /// </summary>
        public string ModelName
        {
            get
            {
                return _modelName;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same text again
                // does not notify the view.
                if (_modelName != value)
                {
                    _modelName = value;
                    OnPropertyChanged("ModelName");
                }
            }
        }

        /// <summary>
        /// Holds one entry per ModelMetadata, in the same order, so entry i is the drop-down for
        /// ModelMetadatas[i]. The setter raises no notification, so replacing the collection is not
        /// seen by the view.
        /// </summary>
        private ObservableCollection<ListPortalIndexModel> _listPortalIndexModels = new ObservableCollection<ListPortalIndexModel>();

        /// <summary>
        /// Listes des listes d'indexes du portail
        /// </summary>
        public ObservableCollection<ListPortalIndexModel> ListPortalIndexModel
        {
            get
            {
                return _listPortalIndexModels;
            }
            set
            {
                _listPortalIndexModels = value;
            }
        }

        private PortalDocTypeModel _selectedPortalDocumentType;

        /// <summary>
        /// Object représentante l'item du combobox type de document dans le portail sélectionné
        /// </summary>
        public PortalDocTypeModel SelectedPortalDocumentType
        {
            get
            {
                return _selectedPortalDocumentType;
            }
            set
            {
                // Setting the current value again does nothing, including no notification and no
                // rebuild of the lists.
                if (this._selectedPortalDocumentType != value)
                {
                    try
                    {
                        this._selectedPortalDocumentType = value;
                        // Clearing the type empties the per-model lists but leaves
                        // PortalDocTypeMetadatas as it was.
                        if (this._selectedPortalDocumentType == null)
                        {
                            if (this.ListPortalIndexModel != null)
                            {
                                this.ListPortalIndexModel.Clear();
                            }
                        }

                        // A type with Id 0 is selected without any rebuild, so the old lists stay
                        // in place.
                        if (this._selectedPortalDocumentType != null && this._selectedPortalDocumentType.Id != 0)
                        {
                            this.PortalDocTypeMetadatas.Clear();

                            if (this.ListPortalIndexModel != null)
                            {
                                this.ListPortalIndexModel.Clear();
                            }

                            // on alimente la liste des métadata du type choisi
                            var docType = docTypes.FirstOrDefault(t => t.type.id == this._selectedPortalDocumentType.Id.ToString());
                            // Looks in the cached docTypes by comparing the string id. If no type
                            // matches, docType is null and the exception that follows is logged by
                            // the catch below, leaving the lists empty.
                            foreach (var metadata in docType.type.metadatas)
                            {
                                // A metadata that has a list gets the DMS List type; any other
                                // keeps its own type. int.Parse throws on a non-numeric id, and
                                // the catch below handles it.
                                PortalDocTypeMetadatas.Add(new PortalIndexModel()
                                {
                                    IdIndexPortal = int.Parse(metadata.metadata.id),
                                    IsMandatory = metadata.metadata.mandatory,
                                    Name = metadata.metadata.name,
                                    TypeIndex = metadata.metadata.list == null ? metadata.metadata.type : DMSType.List.ToString()
                                });
                            }

                            // Each list starts with a blank PortalIndexModel so that a model can
                            // be left unmapped. FillMappingConfiguration treats a selection whose
                            // IdIndexPortal is 0 as no choice.
                            foreach (var model in ModelMetadatas)
                            {
                                if (this.ListPortalIndexModel != null)
                                {
                                    this.ListPortalIndexModel.Add(new ListPortalIndexModel());
                                    // IndexOf finds this model's position. That is the entry just
                                    // added, because the list was cleared above and grows in the
                                    // same order as ModelMetadatas.
                                    this.ListPortalIndexModel[ModelMetadatas.IndexOf(model)].LstPortalIndexModel.Add(new PortalIndexModel());
                                    foreach (var portalIndex in PortalDocTypeMetadatas)
                                    {
                                        // The same PortalIndexModel instances go into every list.
                                        // Changing IsEnabled on one therefore changes it in all
                                        // the drop-downs.
                                        this.ListPortalIndexModel[ModelMetadatas.IndexOf(model)].LstPortalIndexModel.Add(portalIndex);
                                    }
                                }
                            }
                            // Restores selections only when a newly added category is pending or
                            // the stored configuration is for this same type. Because of this
                            // check, FillPortalIndex always has one of the two sources it reads.
                            if (idFilingCategoryToSelect > 0 || (mappingConfiguration != null && mappingConfiguration.IdPortalDocType == _selectedPortalDocumentType.Id))
                            {
                                FillPortalIndex();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and not rethrown; the property change below is still
                        // raised with the new value.
                        DICommon.LogManager.Error(string.Empty, GetType(), ex);
                    }
                    OnPropertyChanged("SelectedPortalDocumentType");
                }
            }
        }

        private ObservableCollection<PortalIndexModel> _portalDocTypeMetadatas = new ObservableCollection<PortalIndexModel>();

        /// <summary>
        /// Liste de type d'index modèle pour chaque doctype dans DocBase
        /// </summary>
        public ObservableCollection<PortalIndexModel> PortalDocTypeMetadatas
        {
            get
            {
                return _portalDocTypeMetadatas;
            }
            set
            {
                _portalDocTypeMetadatas = value;
            }
        }

        /// <summary>
        /// Starts as an empty PortalIndexModel rather than null.
        /// </summary>
        private PortalIndexModel _selectedPortalDocTypeMetadata = new PortalIndexModel();

        /// <summary>
        /// Object représentant l'item du combobox métadata dans le portail sélectionné
        /// </summary>
        public PortalIndexModel SelectedPortalDocTypeMetadata
        {
            get
            {
                return _selectedPortalDocTypeMetadata;
            }
            set
            {
                if (this._selectedPortalDocTypeMetadata != value)
                {
                    this._selectedPortalDocTypeMetadata = value;
                    OnPropertyChanged("SelectedPortalDocTypeMetadata");
                }
            }
        }

        private string _errMessage;

        /// <summary>
        /// Message d'erreur
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errMessage;
            }
            set
            {
                if (_errMessage != value)
                {
                    _errMessage = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// Collapsed at start. It is set to Visible together with ErrorMessage whenever validation
        /// or loading fails.
        /// </summary>
        private Visibility _errMessageVisibility = Visibility.Collapsed;

        /// <summary>
        /// Visibilité du label erreur
        /// </summary>
        public Visibility ErrorMessageVisibility
        {
            get
            {
                return _errMessageVisibility;
            }
            set
            {
                if (_errMessageVisibility != value)
                {
                    _errMessageVisibility = value;
                    OnPropertyChanged("ErrorMessageVisibility");
                }
            }
        }

        /// <summary>
        /// Bouton précédent
        /// </summary>
        public RelayCommand<object> ButtonPreviousCommand { get; set; }

        /// <summary>
        /// Lance le click sur le bouton précédent
        /// </summary>
        /// <param name="window">fenetre où se trouve la page</param>
        public void DoButtonPrevious(object window)
        {
            (((window as MainScreen).DataContext) as MainScreenViewModel).TabMetadataEnabled = true;
            (((window as MainScreen).DataContext) as MainScreenViewModel).TabMappingEnabled = false;
            (((window as MainScreen).DataContext) as MainScreenViewModel).TabMetadataSelected = true;
            (((window as MainScreen).DataContext) as MainScreenViewModel).TabMappingSelected = false;
            // Saves the current choices before leaving. On the next load, with refreshClick false,
            // ListPortalDocTypes_DoWork reselects the stored type and FillPortalIndex restores
            // each pairing.
            FillMappingConfiguration();
        }

        /// <summary>
        /// Lance le click sur le bouton suivant
        /// </summary>
        /// <param name="window">fenetre où se trouve la page</param>
        public bool DoButtonNext(object window)
        {
            // Stays false on every path that does not reach the tab switch, so the caller can tell
            // whether the wizard moved on.
            bool result = false;
            try
            {
                // The wait cursor is reset in finally, which covers the early returns and
                // exceptions as well.
                Mouse.OverrideCursor = Cursors.Wait;
                if (SelectedPortalDocumentType == null)
                {
                    DICommon.LogManager.Info("No selected portal document type", GetType(), null);
                    ErrorMessageVisibility = Visibility.Visible;
                    ErrorMessage = DICommon.Resources.Resource.DataImporterUI_Wizard_InvalidAssociation_EmptyDocType;
                    return result;
                }
                // Must run before validation, because IsValidMappingMetadatas reads
                // mappingConfiguration rather than the drop-downs.
                FillMappingConfiguration();
                if (!IsValidMappingMetadatas())
                {
                    return result;
                }
                // Reached only after validation passes; it hides any message left by an earlier
                // failed attempt.
                ErrorMessageVisibility = Visibility.Collapsed;
                (((window as MainScreen).DataContext) as MainScreenViewModel).TabMappingEnabled = false;
                (((window as MainScreen).DataContext) as MainScreenViewModel).TabFolderEnabled = true;
                (((window as MainScreen).DataContext) as MainScreenViewModel).TabMappingSelected = false;
                (((window as MainScreen).DataContext) as MainScreenViewModel).TabFolderSelected = true;
                result = true;
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace; the finally block still restores the
                // cursor.
                throw;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            return result;
        }

        /// <summary>
        /// Bouton ajouter type de document
        /// </summary>
        public RelayCommand AddDocTypesCommand { get; set; }

        /// <summary>
        /// Lancer la commande ajouter type de document
        /// </summary>
        public void DoAddDocTypesCommand()
        {
            try
            {
                // The dialog gets the live ModelMetadatas collection and blocks until it is
                // closed. The new type appears after the "RefreshFilingCategories" message
                // triggers a reload.
                var win = new AddDocumentTypeWindow(ModelName, ModelMetadatas);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error(string.Empty, GetType(), ex);
            }
        }

        /// <summary>
        /// Bouton rafraichir type de document
        /// </summary>
        public RelayCommand RefreshDocTypesCommand { get; set; }

        /// <summary>
        /// Lancer la commande rafraichir type de document
        /// </summary>
        public void DoRefreshDocTypes()
        {
            try
            {
                // Forces ListPortalDocTypes_DoWork to call the DMS again instead of reusing the
                // cached docTypes.
                refreshClick = true;
                // Dropping the saved configuration stops the worker from reselecting the stored
                // type. It also stops the type setter from restoring stored pairings, unless a new
                // category is pending.
                mappingConfiguration = null;
                ErrorMessageVisibility = Visibility.Collapsed;
                // If the worker is still busy, RunWorkerAsync throws InvalidOperationException,
                // and the catch below logs it.
                GetDocumentTypes();
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error(string.Empty, GetType(), ex);
            }
        }

        /// <summary>
        /// Disable l'index sélectionné et enable l'index qui a été sélectionné
        /// </summary>
        public RelayCommand<object> DisableSelectedIndexPortalCommand { get; set; }

        /// <summary>
        /// Disable l'index sélectionné et enable l'index qui a été sélectionné
        /// </summary>
        public void DoDisableSelectedIndexPortalCommand(object obj)
        {
            try
            {
                // Fed by the drop-down's SelectionChanged event. Any other argument is ignored.
                SelectionChangedEventArgs e = obj as SelectionChangedEventArgs;
                if (e == null)
                {
                    return;
                }
                PortalIndexModel index;
                PortalIndexModel oldIndex = null;
                PortalIndexModel newIndex = null;
                // Only the first removed item and the first added item are used.
                if (e.RemovedItems != null && e.RemovedItems.Count > 0)
                {
                    oldIndex = e.RemovedItems[0] as PortalIndexModel;
                }
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    newIndex = e.AddedItems[0] as PortalIndexModel;
                }

                // The lists share their PortalIndexModel instances, so each lookup finds the same
                // object. The previous choice becomes enabled again and the new one is disabled
                // for every model. For example, switching from id 5 to id 7 enables 5 and disables
                // 7. The blank entry has no name and is never disabled.
                foreach (ListPortalIndexModel item in this.ListPortalIndexModel)
                {
                    if (oldIndex != null)
                    {
                        index = item.LstPortalIndexModel.FirstOrDefault(i => i.IdIndexPortal == oldIndex.IdIndexPortal);
                        if (index != null)
                        {
                            index.IsEnabled = true;
                        }
                    }
                    if (newIndex != null && !string.IsNullOrEmpty(newIndex.Name))
                    {
                        index = item.LstPortalIndexModel.FirstOrDefault(i => i.IdIndexPortal == newIndex.IdIndexPortal);
                        if (index != null)
                        {
                            index.IsEnabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error(string.Empty, GetType(), ex);
            }
        }

        /// <summary>
        /// Thread pour le chargement des types et modèles
        /// </summary>
        private readonly BackgroundWorker bkgListPortalDocTypes = new BackgroundWorker();

        /// <summary>
        /// Methode principale thread princpal
        /// </summary>
        private void ListPortalDocTypes_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Shows the busy indicator. RunWorkerCompleted hides it again.
                Messenger.Default.Send<LoaderMessage, MainScreenViewModel>(new LoaderMessage() { IsBusy = true, Message = DICommon.Resources.Resource.DataImporter_Wizard_Mapping_LoadingDoctypes });
                // Calls the DMS when nothing is cached yet or a refresh was requested; otherwise
                // the cached list is reused.
                e.Result = (docTypes == null || refreshClick) ? DICommon.DMS.DMSHelper.GetDocumentTypes(DICommon.DIConfig.DIConfigInstance) : docTypes;
                // Only a List<DocumentType> is used. Any other result leaves PortalDocumentTypes
                // empty, since GetDocumentTypes cleared it before starting.
                if (e.Result != null && e.Result.GetType() == typeof(List<DocumentType>))
                {
                    docTypes = e.Result as List<DocumentType>;
                    // The bound collections and the selection must change on the UI thread. Invoke
                    // makes the worker wait until this block has finished.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        foreach (DocumentType docType in docTypes)
                        {
                            PortalDocumentTypes.Add(new PortalDocTypeModel { Id = int.Parse(docType.type.id), Name = docType.type.name });
                        }
                        // In edit mode the stored mapping is read from the database only once for
                        // this view model; later loads reuse mappingConfiguration.
                        if (MainScreenViewModel.EditMode && !isConfigLoaded)
                        {
                            LoadMappingConfiguration();
                            isConfigLoaded = true;
                        }
                        // After a refresh the stored type is not reselected, so the user starts
                        // from an empty choice.
                        if (mappingConfiguration != null && (!refreshClick) && PortalDocumentTypes != null && PortalDocumentTypes.Count() > 0)
                        {
                            SelectedPortalDocumentType = PortalDocumentTypes.FirstOrDefault(t => t.Id == mappingConfiguration.IdPortalDocType);
                        }
                        // A newly added filing category takes priority over the stored type,
                        // because it is assigned last. Its id is used once, so later loads keep
                        // the stored choices.
                        if (idFilingCategoryToSelect > 0)
                        {
                            SelectedPortalDocumentType = PortalDocumentTypes.FirstOrDefault(t => t.Id == idFilingCategoryToSelect);
                            idFilingCategoryToSelect = 0;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // The exception is handled here, so RunWorkerCompleted sees no error. The loader
                // is hidden and the message is shown on the page.
                DICommon.LogManager.Error(string.Empty, GetType(), ex);
                Messenger.Default.Send<LoaderMessage, MainScreenViewModel>(new LoaderMessage() { IsBusy = false, Message = string.Empty });
                ErrorMessage = ex.Message;
                ErrorMessageVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Méthode au terminer du thread ListPortalDocTypes_DoWork
        /// </summary>
        private void ListPortalDocTypes_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork whether it succeeded or failed, so the busy indicator never stays
            // on.
            Messenger.Default.Send<LoaderMessage, MainScreenViewModel>(new LoaderMessage() { IsBusy = false, Message = string.Empty });
        }

        /// <summary>
        /// On alimente la liste des types de document
        /// </summary>
        private void GetDocumentTypes()
        {
            // Cleared on the UI thread before the worker starts, because DoWork only appends
            // types.
            PortalDocumentTypes.Clear();
            this.bkgListPortalDocTypes.RunWorkerAsync();
        }

        /// <summary>
        /// On alimente la liste des modèles de métadata
        /// </summary>
        private void LoadModelMetadata()
        {
            // Builds new ModelMetadata instances each time. For this reason FillPortalIndex
            // matches stored entries by Name and XmlPath and not by reference.
            ModelMetadatas.Clear();
            foreach (MetadataConfiguration configuration in MetadataUCViewModel.MetadataConfigurations)
            {
                ModelMetadatas.Add(new ModelMetadata(configuration.SelectedIdentifier.Text, configuration.MetatadataXPath, configuration.MetadataSetting));
            }
        }

        /// <summary>
        /// Remplir la page de mapping en chargeant tous les doc types et métadatas
        /// </summary>
        private void LoadMappingData()
        {
            // Resets the refresh flag so that cached types are reused and stored choices are
            // restored. The worker's dispatcher callback waits for the UI thread, so
            // LoadModelMetadata, which runs just after on that thread, normally finishes before a
            // type is selected and the per-model lists are built.
            refreshClick = false;
            GetDocumentTypes();
            LoadModelMetadata();
        }

        /// <summary>
        /// Remplir la liste des index portails aves les bonnes valeurs sélectionnées
        /// </summary>
        private void FillPortalIndex()
        {
            try
            {
                foreach (ModelMetadata modelMetadata in ModelMetadatas)
                {
                    if (this.ListPortalIndexModel != null)
                    {
                        // Takes the drop-down at this model's position; this relies on the lists
                        // having been built by the type setter in the same order.
                        ListPortalIndexModel listPortalIndex = this.ListPortalIndexModel[ModelMetadatas.IndexOf(modelMetadata)];
                        ModelMetadata portalIndex = null;
                        // After a new category is added, each model's drop-down is preselected
                        // with the portal metadata of the same name. Nothing is disabled on this
                        // path.
                        if (idFilingCategoryToSelect > 0)
                        {
                            listPortalIndex.SelectedPortalIndexModel = listPortalIndex.LstPortalIndexModel.FirstOrDefault(x => x.Name == modelMetadata.Name);
                        }
                        else
                        {
                            // From the stored configuration: a model saved as Name "Ref" with
                            // XmlPath "/doc/ref" and PortalIndex.Id "12" selects the entry whose
                            // IdIndexPortal is 12 in that model's list. That entry is marked
                            // disabled so it cannot be chosen twice.
                            portalIndex = mappingConfiguration.ModelListIndex.FirstOrDefault(i => i.Name == modelMetadata.Name && i.XmlPath == modelMetadata.XmlPath);
                            if (portalIndex != null && portalIndex.PortalIndex != null)
                            {
                                var selectedPortalIndex = listPortalIndex.LstPortalIndexModel.FirstOrDefault(indexPortal => indexPortal.IdIndexPortal == int.Parse(portalIndex.PortalIndex.Id));
                                if (selectedPortalIndex != null)
                                {
                                    listPortalIndex.SelectedPortalIndexModel = selectedPortalIndex;
                                    selectedPortalIndex.IsEnabled = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error(string.Empty, GetType(), ex);
            }
        }

        /// <summary>
        /// On alimente la configuration du mapping avec les valeurs sélectionnées
        /// </summary>
        private void FillMappingConfiguration()
        {
            try
            {
                if (SelectedPortalDocumentType != null)
                {
                    // A new object is built each time, but the ModelMetadata instances are shared.
                    // Each has its PortalIndex set in place, and cleared when the blank entry or
                    // nothing is chosen.
                    mappingConfiguration = new MappingConfiguration();
                    mappingConfiguration.IdPortalDocType = SelectedPortalDocumentType.Id;
                    foreach (ModelMetadata modelMetadata in ModelMetadatas)
                    {
                        // The selection comes from the drop-down at the same position as the
                        // model.
                        PortalIndexModel portalIndex = this.ListPortalIndexModel[ModelMetadatas.IndexOf(modelMetadata)].SelectedPortalIndexModel;
                        // A missing selection or the blank entry (IdIndexPortal 0) leaves the
                        // model unmapped.
                        if (portalIndex != null && portalIndex.IdIndexPortal != 0)
                        {
                            modelMetadata.PortalIndex = new PortalIndex(portalIndex.IdIndexPortal.ToString(), portalIndex.Name, portalIndex.IsMandatory);
                        }
                        else
                        {
                            modelMetadata.PortalIndex = null;
                        }
                        // Every model is added, mapped or not, so that IsValidMappingMetadatas can
                        // report the unmapped ones.
                        mappingConfiguration.ModelListIndex.Add(modelMetadata);
                    }
                }
            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error(string.Empty, GetType(), ex);
            }
        }

        /// <summary>
        /// Valide si le mapping des métadonnées est valide
        /// </summary>
        /// <returns></returns>
        private bool IsValidMappingMetadatas()
        {
            try
            {
                // Every model metadata must be paired with a portal metadata.
                if (mappingConfiguration.ModelListIndex.Any(m => m.PortalIndex == null))
                {

                    DICommon.LogManager.Info("Model metadata not mapped", GetType(), null);
                    ErrorMessageVisibility = Visibility.Visible;
                    ErrorMessage = DICommon.Resources.Resource.DataImporterUI_Wizard_InvalidAssociation_ModelMetadatas;
                    return false;
                }
                List<string> portalMandatoryMetadatas = new List<string>();
                List<string> selectedMetadatas = new List<string>();

                // Ids are compared as strings because PortalIndex.Id is a string. With mandatory
                // ids {"3","8"} and selected ids {"3","5"}, Except leaves {"8"} and validation
                // fails.
                portalMandatoryMetadatas = PortalDocTypeMetadatas.Where(p => p.IsMandatory == true)
                                                                 .Select(p => p.IdIndexPortal.ToString())
                                                                 .ToList();
                selectedMetadatas = mappingConfiguration.ModelListIndex.Select(m => m.PortalIndex.Id)
                                                                       .ToList();
                if (portalMandatoryMetadatas.Except(selectedMetadatas).Any())
                {
                    DICommon.LogManager.Info("Mandatory portal metadata not mapped", GetType(), null);
                    ErrorMessageVisibility = Visibility.Visible;
                    ErrorMessage = DICommon.Resources.Resource.DataImporterUI_Wizard_InvalidAssociation_PortalMandatoryMetadatas;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, for example when no configuration has been built, is shown as a
                // general validation error and not as a crash.
                DICommon.LogManager.Error(string.Empty, GetType(), ex);
                ErrorMessageVisibility = Visibility.Visible;
                ErrorMessage = DICommon.Resources.Resource.DataImporterUI_Wizard_ErrorValidatingMapping;
                return false;
            }
        }

        /// <summary>
        /// Charger la configuration du mapping en cours d'édition
        /// </summary>
        private void LoadMappingConfiguration()
        {
            try
            {
                // Item1 is used as the portal document type id and Item2 as the import id of the
                // configuration being edited.
                Tuple<int, int> Ids = DICommon.DbAccess.GetFilingCategoryPortalId_ImportId(MainScreenViewModel.Configuration.ConfigID);
                mappingConfiguration = new MappingConfiguration()
                {
                    IdPortalDocType = Ids.Item1
                };
                foreach (Metadata metadata in MainScreenViewModel.WizardConfiguration.Metadatas)
                {
                    // The stored PortalIndex carries only the portal id, without name or mandatory
                    // flag. That is enough for FillPortalIndex and IsEqual, which compare ids
                    // only.
                    ModelMetadata modelMetadata = new ModelMetadata(metadata.IdDMS, metadata.MetadataXPath, metadata.MetadataSettings)
                    {
                        PortalIndex = new PortalIndex(DICommon.DbAccess.GetMetadataPortalId(metadata.Id).ToString())
                    };
                    mappingConfiguration.ModelListIndex.Add(modelMetadata);
                }
                // Publishes the import id and the reloaded mapping on the shared wizard
                // configuration.
                MainScreenViewModel.WizardConfiguration.ImportId = Ids.Item2;
                MainScreenViewModel.WizardConfiguration.MappingConfiguration = mappingConfiguration;

            }
            catch (Exception ex)
            {
                DICommon.LogManager.Error(string.Empty, GetType(), ex);
            }
        }
    }
}
