/*
 * Drives the configuration wizard. It owns one view model per step and an enabled/selected flag
 * pair per tab, and sends each Next or Previous click to the step whose tab is selected.
 * Initialize must run before the page is used: it resets the shared static state (Configuration,
 * EditMode, MirovelEditMode, WizardConfiguration, the metadata document, GlobalNodes) and, when
 * editing, fills the steps from the stored serialized configuration. On the last step of a branch,
 * a Build method turns the step view models into the typed configuration of that kind.
 * SaveAndClose then serializes it and writes the configuration and its import data in one MySQL
 * transaction before returning to the configuration list.
 */
using DataImporterDAO;
using DataImporterDAO.Utility;
using DataImporterUI.ViewModels.MainWindow;
using DataImporterUI.ViewModels.Wizard.Download;
using DataImporterUI.ViewModels.Wizard.FolderToQueue;
using DataImporterUI.ViewModels.Wizard.Mirovel;
using DataImporterUI.ViewModels.Wizard.Synchronization;
using DataImporterUI.ViewModels.Wizard.Upload;
using DICommon;
using DICommon.Resources;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Utility = DICommon.Helper.Utility;

namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// View model of the configuration wizard (Views/Pages/Wizard/MainScreen.xaml). The type step
    /// chooses the kind of configuration and opens its branch of steps; the last step of a branch
    /// saves the configuration. The step view models move between the tabs through the Tab*Enabled
    /// and Tab*Selected flags and read the static members below.
    /// </summary>
    public class MainScreenViewModel : PropertyChangedClass
    {
        /// <summary>
        /// The configuration being created (a new Configuration) or edited (the stored one). Set by
        /// the configuration list before the page loads.
        /// </summary>
        public static Configuration Configuration;

        /// <summary>
        /// True when an existing configuration is edited.
        /// </summary>
        public static bool EditMode;

        /// <summary>
        /// True when an existing Mirovel configuration is edited: its steps stay reachable.
        /// </summary>
        public static bool MirovelEditMode;

        /// <summary>
        /// What the wizard loaded for the edited configuration (metadata, mapping, import id).
        /// </summary>
        public static WizardConfiguration WizardConfiguration;

        /// <summary>
        /// Stays -1 until a kind is chosen on the type step or loaded by Initialize; DoTypeNext
        /// refuses to leave the type step while it is negative.
        /// </summary>
        private int selectedType = -1;
        private string configurationName;
        /// <summary>
        /// In edit mode this holds the stored name; for a new configuration it stays null. A name
        /// equal to it skips the uniqueness query, so keeping the configuration's own name is never
        /// reported as taken.
        /// </summary>
        private string previousConfigurationName;
        private string errorMessage;
        private bool hasError;
        private bool isBusy;
        private string loaderText;
        /// <summary>
        /// Filled only when a generic configuration is edited. Initialize uses it for the CSV
        /// options, and DoButtonNext later hands it to the folder step after the mapping step
        /// succeeds.
        /// </summary>
        private GenericConfig savedGenericConfig;

        /// <summary>
        /// The step view models are created once per screen and live as long as it does. Their
        /// state persists while the user moves between tabs.
        /// </summary>
        public MainScreenViewModel()
        {
            GenericFileLoaderUCViewModel = new GenericFileLoaderUCViewModel();
            MetadataUCViewModel = new MetadataUCViewModel();
            MappingUCViewModel = new MappingUCViewModel();
            FolderUCViewModel = new FolderUCViewModel();
            MirovelDBUCViewModel = new MirovelDatabaseUCViewModel();
            MirovelRFUCViewModel = new MirovelRemoteFolderUCViewModel();
            MirovelParamUCViewModel = new MirovelParametersUCViewModel();
            FolderToQueueUCViewModel = new FolderToQueueUCViewModel();
            UploadUCViewModel = new UploadUCViewModel();
            DownloadUCViewModel = new DownloadUCViewModel();
            SynchronizationUCViewModel = new SynchronizationUCViewModel();

            // The command parameter, which is the page, reaches the handlers as the window
            // argument that the step view models receive.
            ButtonNextCommand = new RelayCommand<object>(DoButtonNext);
            ButtonPreviousCommand = new RelayCommand<object>(DoButtonPrevious);
            ButtonCancelCommand = new RelayCommand<object>(DoButtonCancel);

            // The mapping step shows its loader here while it reads the portal document types.
            Messenger.Default.Register<LoaderMessage>(this, UpdateLoader);
        }

        #region Step view models
        public GenericFileLoaderUCViewModel GenericFileLoaderUCViewModel { get; }
        public MetadataUCViewModel MetadataUCViewModel { get; }
        public MappingUCViewModel MappingUCViewModel { get; }
        public FolderUCViewModel FolderUCViewModel { get; }
        public MirovelDatabaseUCViewModel MirovelDBUCViewModel { get; }
        public MirovelRemoteFolderUCViewModel MirovelRFUCViewModel { get; }
        public MirovelParametersUCViewModel MirovelParamUCViewModel { get; }
        public FolderToQueueUCViewModel FolderToQueueUCViewModel { get; }
        public UploadUCViewModel UploadUCViewModel { get; }
        public DownloadUCViewModel DownloadUCViewModel { get; }
        public SynchronizationUCViewModel SynchronizationUCViewModel { get; }
        #endregion

        #region Type step
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public string ConfigurationName
        {
            get { return configurationName; }
            set
            {
                configurationName = value;
                OnPropertyChanged(nameof(ConfigurationName));
            }
        }

        /// <summary>
        /// The DIEnum.CONFIGTYPE_* value chosen on the type step, -1 before a choice.
        /// </summary>
        public int SelectedType
        {
            get { return selectedType; }
            set
            {
                // All six Is*Type flags are raised because each one is computed from this value.
                // For example, setting CONFIGTYPE_UPLOAD makes IsUploadType true, and the
                // notification for the others lets a previously checked option turn off.
                selectedType = value;
                OnPropertyChanged(nameof(IsGenericType));
                OnPropertyChanged(nameof(IsMirovelType));
                OnPropertyChanged(nameof(IsFolderToQueueType));
                OnPropertyChanged(nameof(IsUploadType));
                OnPropertyChanged(nameof(IsDownloadType));
                OnPropertyChanged(nameof(IsSynchronizationType));
            }
        }

        /// <summary>
        /// The setter ignores false, so a control that unchecks does not reset the kind. Only the
        /// option turning true writes SelectedType.
        /// </summary>
        public bool IsGenericType
        {
            get { return selectedType == DIEnum.CONFIGTYPE_GENERIC; }
            // Writing true routes through SelectedType, so every flag is notified, not only this
            // one.
            set { if (value) SelectedType = DIEnum.CONFIGTYPE_GENERIC; }
        }

        public bool IsMirovelType
        {
            get { return selectedType == DIEnum.CONFIGTYPE_MIROVEL; }
            set { if (value) SelectedType = DIEnum.CONFIGTYPE_MIROVEL; }
        }

        public bool IsFolderToQueueType
        {
            get { return selectedType == DIEnum.CONFIGTYPE_FOLDERTOQUEUE; }
            set { if (value) SelectedType = DIEnum.CONFIGTYPE_FOLDERTOQUEUE; }
        }

        public bool IsUploadType
        {
            get { return selectedType == DIEnum.CONFIGTYPE_UPLOAD; }
            set { if (value) SelectedType = DIEnum.CONFIGTYPE_UPLOAD; }
        }

        public bool IsDownloadType
        {
            get { return selectedType == DIEnum.CONFIGTYPE_DOWNLOAD; }
            set { if (value) SelectedType = DIEnum.CONFIGTYPE_DOWNLOAD; }
        }

        public bool IsSynchronizationType
        {
            get { return selectedType == DIEnum.CONFIGTYPE_SYNCHRONIZATION; }
            set { if (value) SelectedType = DIEnum.CONFIGTYPE_SYNCHRONIZATION; }
        }

        /// <summary>
        /// The kind of a stored configuration cannot change.
        /// </summary>
        public bool IsTypeChoiceEnabled
        {
            // EditMode is a plain static field with no notification of its own, so Initialize
            // raises this property after EditMode changes.
            get { return !EditMode; }
        }
        #endregion

        #region Messages and loader
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool HasError
        {
            get { return hasError; }
            set
            {
                hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string LoaderText
        {
            get { return loaderText; }
            set
            {
                loaderText = value;
                OnPropertyChanged(nameof(LoaderText));
            }
        }

        /// <summary>
        /// Called by the messenger for each LoaderMessage registered in the constructor. Both
        /// values are copied, so a message with IsBusy false hides the loader and also replaces its
        /// text.
        /// </summary>
        private void UpdateLoader(LoaderMessage loaderMessage)
        {
            IsBusy = loaderMessage.IsBusy;
            LoaderText = loaderMessage.Message;
        }

        /// <summary>
        /// DoButtonNext and DoButtonPrevious set HasError back to false before they run, so a shown
        /// error lasts only until the next button click.
        /// </summary>
        private void ShowError(string message)
        {
            ErrorMessage = message;
            HasError = true;
        }
        #endregion

        #region Tabs
        /// <summary>
        /// Each step has two flags: Enabled makes its tab reachable and Selected makes it the
        /// current one. Only a change of value raises notifications, so setting the same value
        /// twice stays silent.
        /// </summary>
        private bool tabTypeEnabled;
        public bool TabTypeEnabled
        {
            get { return tabTypeEnabled; }
            set
            {
                if (tabTypeEnabled != value)
                {
                    tabTypeEnabled = value;
                    OnPropertyChanged(nameof(TabTypeEnabled));
                }
            }
        }

        private bool tabTypeSelected;
        /// <summary>
        /// Each Selected setter also raises NextButtonContent and IsPreviousEnabled, because both
        /// are computed from the Selected flags. Without this, the buttons would keep the caption
        /// and state of the previous tab.
        /// </summary>
        public bool TabTypeSelected
        {
            get { return tabTypeSelected; }
            set
            {
                if (tabTypeSelected != value)
                {
                    tabTypeSelected = value;
                    OnPropertyChanged(nameof(TabTypeSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabGenericFileLoaderEnabled;
        public bool TabGenericFileLoaderEnabled
        {
            get { return tabGenericFileLoaderEnabled; }
            set
            {
                if (tabGenericFileLoaderEnabled != value)
                {
                    tabGenericFileLoaderEnabled = value;
                    OnPropertyChanged(nameof(TabGenericFileLoaderEnabled));
                }
            }
        }

        private bool tabGenericFileLoaderSelected;
        /// <summary>
        /// Follows the same pattern as the other Selected flags: the step view models switch these
        /// pairs to move forward or back within the generic branch.
        /// </summary>
        public bool TabGenericFileLoaderSelected
        {
            get { return tabGenericFileLoaderSelected; }
            set
            {
                if (tabGenericFileLoaderSelected != value)
                {
                    tabGenericFileLoaderSelected = value;
                    OnPropertyChanged(nameof(TabGenericFileLoaderSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabMetadataEnabled;
        public bool TabMetadataEnabled
        {
            get { return tabMetadataEnabled; }
            set
            {
                if (tabMetadataEnabled != value)
                {
                    tabMetadataEnabled = value;
                    OnPropertyChanged(nameof(TabMetadataEnabled));
                }
            }
        }

        private bool tabMetadataSelected;
        public bool TabMetadataSelected
        {
            get { return tabMetadataSelected; }
            set
            {
                if (tabMetadataSelected != value)
                {
                    tabMetadataSelected = value;
                    OnPropertyChanged(nameof(TabMetadataSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabMappingEnabled;
        public bool TabMappingEnabled
        {
            get { return tabMappingEnabled; }
            set
            {
                if (tabMappingEnabled != value)
                {
                    tabMappingEnabled = value;
                    OnPropertyChanged(nameof(TabMappingEnabled));
                }
            }
        }

        private bool tabMappingSelected;
        /// <summary>
        /// DoButtonNext checks this flag to decide whether the folder step must first be filled
        /// from the saved configuration.
        /// </summary>
        public bool TabMappingSelected
        {
            get { return tabMappingSelected; }
            set
            {
                if (tabMappingSelected != value)
                {
                    tabMappingSelected = value;
                    OnPropertyChanged(nameof(TabMappingSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabFolderEnabled;
        public bool TabFolderEnabled
        {
            get { return tabFolderEnabled; }
            set
            {
                if (tabFolderEnabled != value)
                {
                    tabFolderEnabled = value;
                    OnPropertyChanged(nameof(TabFolderEnabled));
                }
            }
        }

        private bool tabFolderSelected;
        /// <summary>
        /// This is the last tab of the generic branch, so selecting it turns the Next button into
        /// Save.
        /// </summary>
        public bool TabFolderSelected
        {
            get { return tabFolderSelected; }
            set
            {
                if (tabFolderSelected != value)
                {
                    tabFolderSelected = value;
                    OnPropertyChanged(nameof(TabFolderSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabMirovelDBEnabled;
        public bool TabMirovelDBEnabled
        {
            get { return tabMirovelDBEnabled; }
            set
            {
                if (tabMirovelDBEnabled != value)
                {
                    tabMirovelDBEnabled = value;
                    OnPropertyChanged(nameof(TabMirovelDBEnabled));
                }
            }
        }

        private bool tabMirovelDBSelected;
        public bool TabMirovelDBSelected
        {
            get { return tabMirovelDBSelected; }
            set
            {
                if (tabMirovelDBSelected != value)
                {
                    tabMirovelDBSelected = value;
                    OnPropertyChanged(nameof(TabMirovelDBSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabMirovelRemoteFolderEnabled;
        public bool TabMirovelRemoteFolderEnabled
        {
            get { return tabMirovelRemoteFolderEnabled; }
            set
            {
                if (tabMirovelRemoteFolderEnabled != value)
                {
                    tabMirovelRemoteFolderEnabled = value;
                    OnPropertyChanged(nameof(TabMirovelRemoteFolderEnabled));
                }
            }
        }

        private bool tabMirovelRemoteFolderSelected;
        public bool TabMirovelRemoteFolderSelected
        {
            get { return tabMirovelRemoteFolderSelected; }
            set
            {
                if (tabMirovelRemoteFolderSelected != value)
                {
                    tabMirovelRemoteFolderSelected = value;
                    OnPropertyChanged(nameof(TabMirovelRemoteFolderSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabMirovelParametersEnabled;
        public bool TabMirovelParametersEnabled
        {
            get { return tabMirovelParametersEnabled; }
            set
            {
                if (tabMirovelParametersEnabled != value)
                {
                    tabMirovelParametersEnabled = value;
                    OnPropertyChanged(nameof(TabMirovelParametersEnabled));
                }
            }
        }

        private bool tabMirovelParametersSelected;
        /// <summary>
        /// This is the last tab of the Mirovel branch; its Next saves the Mirovel configuration.
        /// </summary>
        public bool TabMirovelParametersSelected
        {
            get { return tabMirovelParametersSelected; }
            set
            {
                if (tabMirovelParametersSelected != value)
                {
                    tabMirovelParametersSelected = value;
                    OnPropertyChanged(nameof(TabMirovelParametersSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabFolderToQueueEnabled;
        public bool TabFolderToQueueEnabled
        {
            get { return tabFolderToQueueEnabled; }
            set
            {
                if (tabFolderToQueueEnabled != value)
                {
                    tabFolderToQueueEnabled = value;
                    OnPropertyChanged(nameof(TabFolderToQueueEnabled));
                }
            }
        }

        private bool tabFolderToQueueSelected;
        /// <summary>
        /// The folder to queue, upload, download and synchronization kinds each have a single step.
        /// DoTypeNext selects it directly, so its first Next already saves.
        /// </summary>
        public bool TabFolderToQueueSelected
        {
            get { return tabFolderToQueueSelected; }
            set
            {
                if (tabFolderToQueueSelected != value)
                {
                    tabFolderToQueueSelected = value;
                    OnPropertyChanged(nameof(TabFolderToQueueSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabDownloadEnabled;
        public bool TabDownloadEnabled
        {
            get { return tabDownloadEnabled; }
            set
            {
                if (tabDownloadEnabled != value)
                {
                    tabDownloadEnabled = value;
                    OnPropertyChanged(nameof(TabDownloadEnabled));
                }
            }
        }

        private bool tabDownloadSelected;
        public bool TabDownloadSelected
        {
            get { return tabDownloadSelected; }
            set
            {
                if (tabDownloadSelected != value)
                {
                    tabDownloadSelected = value;
                    OnPropertyChanged(nameof(TabDownloadSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabUploadEnabled;
        public bool TabUploadEnabled
        {
            get { return tabUploadEnabled; }
            set
            {
                if (tabUploadEnabled != value)
                {
                    tabUploadEnabled = value;
                    OnPropertyChanged(nameof(TabUploadEnabled));
                }
            }
        }

        private bool tabUploadSelected;
        public bool TabUploadSelected
        {
            get { return tabUploadSelected; }
            set
            {
                if (tabUploadSelected != value)
                {
                    tabUploadSelected = value;
                    OnPropertyChanged(nameof(TabUploadSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        private bool tabSynchronizationEnabled;
        public bool TabSynchronizationEnabled
        {
            get { return tabSynchronizationEnabled; }
            set
            {
                if (tabSynchronizationEnabled != value)
                {
                    tabSynchronizationEnabled = value;
                    OnPropertyChanged(nameof(TabSynchronizationEnabled));
                }
            }
        }

        private bool tabSynchronizationSelected;
        public bool TabSynchronizationSelected
        {
            get { return tabSynchronizationSelected; }
            set
            {
                if (tabSynchronizationSelected != value)
                {
                    tabSynchronizationSelected = value;
                    OnPropertyChanged(nameof(TabSynchronizationSelected));
                    OnPropertyChanged(nameof(NextButtonContent));
                    OnPropertyChanged(nameof(IsPreviousEnabled));
                }
            }
        }

        /// <summary>
        /// The last step of each branch saves.
        /// </summary>
        public string NextButtonContent
        {
            get
            {
                // The caption becomes Save when any of these six tabs is selected. For example, on
                // the mapping tab it reads Next, and once the folder tab is selected it reads
                // Save.
                if (TabFolderSelected || TabMirovelParametersSelected || TabFolderToQueueSelected || TabUploadSelected || TabDownloadSelected || TabSynchronizationSelected)
                {
                    return Resource.DataImporterUI_Wizard_SaveButtonContent;
                }
                return Resource.DataImporterUI_Wizard_NextButtonContent;
            }
        }

        public bool IsPreviousEnabled
        {
            // Previous is enabled on every tab except the type step; DoButtonPrevious has no
            // branch for that step.
            get { return !TabTypeSelected; }
        }
        #endregion

        #region Load
        /// <summary>
        /// Starts the wizard on the type step. In edit mode it fills the steps of the stored
        /// configuration's kind from its serialized configuration.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // When no configuration was set, the wizard starts a new one, and the ConfigID
                // check below then decides whether it counts as new.
                if (Configuration == null)
                {
                    Configuration = new Configuration();
                }
                // The ConfigID decides the mode: for example, 12 means editing a stored
                // configuration, while 0 means creating one.
                EditMode = Configuration.ConfigID > 0;
                MirovelEditMode = EditMode && Configuration.ConfigType == DIEnum.CONFIGTYPE_MIROVEL;
                // A fresh WizardConfiguration is created on each start, so SaveAndClose never
                // compares the mapping against the one from an earlier wizard session.
                WizardConfiguration = new WizardConfiguration { Configuration = Configuration };
                // GlobalNodes is a process-wide singleton and outlives the page. Without these
                // resets, the metadata document and nodes of an earlier wizard session would show
                // up in this one.
                MetadataUCViewModel.xmlDocument = null;
                MetadataUCViewModel.MetadataConfigurations.Clear();
                GlobalNodes.Instance.NodesCollection = new List<Node>();
                OnPropertyChanged(nameof(IsTypeChoiceEnabled));

                // The type step opens first in both modes; in edit mode IsTypeChoiceEnabled keeps
                // the kind fixed while the name can still change.
                TabTypeEnabled = true;
                TabTypeSelected = true;

                if (EditMode)
                {
                    ConfigurationName = Configuration.ConfigName;
                    previousConfigurationName = Configuration.ConfigName;
                    // Setting the stored kind through the property updates the Is*Type flags bound
                    // on the type step.
                    SelectedType = Configuration.ConfigType;
                    switch (Configuration.ConfigType)
                    {
                        case DIEnum.CONFIGTYPE_GENERIC:
                            // For a generic configuration, the stored metadata are read by
                            // ConfigID into WizardConfiguration, and the CSV options go to the
                            // loader step now. The folder step is filled later from
                            // savedGenericConfig.
                            savedGenericConfig = ObjectXMLSerializer<GenericConfig>.Deserialize(Configuration.ByteArrayConfig);
                            WizardConfiguration.Metadatas = DbAccess.GetConfigurationMetadatas(Configuration.ConfigID);
                            GenericFileLoaderUCViewModel.LoadCsvOptionConfig(savedGenericConfig);
                            break;
                        case DIEnum.CONFIGTYPE_MIROVEL:
                            MirovelDBUCViewModel.LoadConfig();
                            MirovelRFUCViewModel.LoadConfig();
                            MirovelParamUCViewModel.LoadConfig();
                            break;
                        case DIEnum.CONFIGTYPE_FOLDERTOQUEUE:
                            // Each kind is read back with the same type that SaveAndClose<T> wrote
                            // it with. Changing the type a Build method returns therefore also
                            // requires changing the type deserialized here.
                            FolderToQueueUCViewModel.LoadConfig(ObjectXMLSerializer<FolderToQueueConfig>.Deserialize(Configuration.ByteArrayConfig));
                            break;
                        case DIEnum.CONFIGTYPE_UPLOAD:
                            UploadUCViewModel.LoadConfig(ObjectXMLSerializer<UploadConfig>.Deserialize(Configuration.ByteArrayConfig));
                            break;
                        case DIEnum.CONFIGTYPE_DOWNLOAD:
                            DownloadUCViewModel.LoadConfig(ObjectXMLSerializer<DownloadConfig>.Deserialize(Configuration.ByteArrayConfig));
                            break;
                        case DIEnum.CONFIGTYPE_SYNCHRONIZATION:
                            SynchronizationUCViewModel.LoadConfig(ObjectXMLSerializer<SynchronizationConfig>.Deserialize(Configuration.ByteArrayConfig));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading is logged and reported with a single editing error.
                // The steps loaded before the failure keep their values.
                LogManager.Error("Error loading the configuration in the wizard", GetType(), ex);
                ShowError(Resource.DataImporterUI_Configuration_ErrorWhileEditingConfiguration);
            }
        }

        /// <summary>
        /// Stops the messages to this page's view models once the page is left.
        /// </summary>
        public void Cleanup()
        {
            // Removes the registrations of this view model and the two step view models, so their
            // handlers stop receiving messages once the page is left.
            Messenger.Default.Unregister(this);
            Messenger.Default.Unregister(MetadataUCViewModel);
            Messenger.Default.Unregister(MappingUCViewModel);
        }
        #endregion

        #region Buttons
        public ICommand ButtonNextCommand { get; set; }
        public ICommand ButtonPreviousCommand { get; set; }
        public ICommand ButtonCancelCommand { get; set; }

        /// <summary>
        /// Runs the Next of the selected step; on the last step of a branch, saves.
        /// </summary>
        /// <param name="window">the MainScreen page</param>
        public void DoButtonNext(object window)
        {
            // Exactly one Selected flag is expected to be true. The order of this else-if chain
            // decides which step runs if more than one were set.
            try
            {
                HasError = false;
                if (TabTypeSelected)
                {
                    DoTypeNext();
                }
                else if (TabGenericFileLoaderSelected)
                {
                    // Passing the static field by ref lets the step replace the Configuration
                    // object itself, and the new object is then what SaveAndClose saves.
                    GenericFileLoaderUCViewModel.DoButtonNext(window, ref Configuration);
                }
                else if (TabMetadataSelected)
                {
                    MetadataUCViewModel.DoButtonNext(window);
                }
                else if (TabMappingSelected)
                {
                    // The folder step is filled from the stored configuration only after the
                    // mapping step succeeds, only in edit mode, and only while FolderUCViewModel
                    // reports it is not yet loaded.
                    if (MappingUCViewModel.DoButtonNext(window) && EditMode && !FolderUCViewModel.IsConfigLoaded)
                    {
                        FolderUCViewModel.LoadConfig(savedGenericConfig);
                    }
                }
                else if (TabFolderSelected)
                {
                    // FolderUCViewModel.DoButtonNext returns true when the folder step accepts its
                    // input. Only then is the generic configuration built and saved, together with
                    // the mapping from the mapping step.
                    if (FolderUCViewModel.DoButtonNext(window))
                    {
                        SaveAndClose(BuildGenericConfig(), MappingUCViewModel.mappingConfiguration);
                    }
                }
                else if (TabMirovelDBSelected)
                {
                    MirovelDBUCViewModel.DoButtonNext(window, ref Configuration);
                }
                else if (TabMirovelRemoteFolderSelected)
                {
                    MirovelRFUCViewModel.DoButtonNext(window, ref Configuration);
                }
                else if (TabMirovelParametersSelected)
                {
                    // The parameters step also receives the documents path and remote folder
                    // settings gathered on the remote folder step, and returns true when the
                    // configuration may be saved.
                    if (MirovelParamUCViewModel.DoButtonNext(ref Configuration, MirovelRFUCViewModel.DocumentsPath, MirovelRFUCViewModel.RemoteFolderParams))
                    {
                        SaveAndClose(BuildMirovelConfig(), null);
                    }
                }
                else if (TabFolderToQueueSelected)
                {
                    // The duplicate folder check runs before the step's own Next. When it fails,
                    // only the error is shown and nothing is saved.
                    if (FolderToQueueUCViewModel.HasDuplicateFolder())
                    {
                        ShowError(Resource.DataImporterUI_Wizard_FolderUC_FolderAlreadyConfiguredMessage);
                    }
                    else if (FolderToQueueUCViewModel.DoButtonNext(window))
                    {
                        SaveAndClose(BuildFolderToQueueConfig(), null);
                    }
                }
                else if (TabUploadSelected)
                {
                    if (UploadUCViewModel.DoButtonNext(window))
                    {
                        SaveAndClose(BuildUploadConfig(), null);
                    }
                }
                else if (TabDownloadSelected)
                {
                    if (DownloadUCViewModel.DoButtonNext(window))
                    {
                        SaveAndClose(BuildDownloadConfig(), null);
                    }
                }
                else if (TabSynchronizationSelected)
                {
                    if (SynchronizationUCViewModel.DoButtonNext(window))
                    {
                        SaveAndClose(BuildSynchronizationConfig(), null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step, including those thrown while saving outside
                // SaveAndClose's own handler, show their raw message in the error area.
                LogManager.Error("Error DoButtonNext", GetType(), ex);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Runs the Previous of the selected step.
        /// </summary>
        /// <param name="window">the MainScreen page</param>
        public void DoButtonPrevious(object window)
        {
            // There is no type-step branch: IsPreviousEnabled is false there, so nothing needs
            // undoing.
            try
            {
                HasError = false;
                if (TabGenericFileLoaderSelected)
                {
                    GenericFileLoaderUCViewModel.DoButtonPrevious(window, ref Configuration);
                }
                else if (TabMetadataSelected)
                {
                    MetadataUCViewModel.DoButtonPrevious(window);
                }
                else if (TabMappingSelected)
                {
                    MappingUCViewModel.DoButtonPrevious(window);
                }
                else if (TabFolderSelected)
                {
                    FolderUCViewModel.DoButtonPrevious(window);
                }
                else if (TabMirovelDBSelected)
                {
                    MirovelDBUCViewModel.DoButtonPrevious(window, ref Configuration);
                }
                else if (TabMirovelRemoteFolderSelected)
                {
                    MirovelRFUCViewModel.DoButtonPrevious(window, ref Configuration);
                }
                else if (TabMirovelParametersSelected)
                {
                    MirovelParamUCViewModel.DoButtonPrevious(window, ref Configuration);
                }
                else if (TabFolderToQueueSelected)
                {
                    FolderToQueueUCViewModel.DoButtonPrevious(window);
                }
                else if (TabUploadSelected)
                {
                    UploadUCViewModel.DoButtonPrevious(window);
                }
                else if (TabDownloadSelected)
                {
                    DownloadUCViewModel.DoButtonPrevious(window);
                }
                else if (TabSynchronizationSelected)
                {
                    SynchronizationUCViewModel.DoButtonPrevious(window);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error DoButtonPrevious", GetType(), ex);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Back to the configuration list through the menu, which asks whether to leave the wizard.
        /// </summary>
        private void DoButtonCancel(object window)
        {
            (Application.Current.MainWindow as DataImporterUI.MainWindow).leftmenuViewModel.DoUpdateConfigurationLayoutCommand(LeftMenuViewModel.pageRules);
        }

        /// <summary>
        /// The type step needs a name not used by another configuration and a kind; it then opens
        /// the first step of that kind.
        /// </summary>
        private void DoTypeNext()
        {
            // The checks run in this order and the first failure stops the method, so an empty
            // name is reported before a missing kind.
            if (string.IsNullOrWhiteSpace(ConfigurationName))
            {
                ShowError(Resource.DataImporterUI_Wizard_PutConfigurationName);
                return;
            }
            if (SelectedType < 0)
            {
                ShowError(Resource.DataImporterUI_Wizard_SelectConfigurationType);
                return;
            }
            // For example, when editing a configuration and keeping its name, the query is
            // skipped; renaming it runs the query. A new configuration has a null previous name,
            // so every non-empty name is queried.
            if (ConfigurationName != previousConfigurationName && DbAccess.ConfigurationExists(ConfigurationName, Utility.MySqlConnectionInstance))
            {
                ShowError(Resource.DataImporterUI_Wizard_ConfigurationNameAlreadyUser);
                return;
            }

            // The type tab is disabled and deselected before the first tab of the chosen kind is
            // enabled and selected.
            TabTypeEnabled = false;
            TabTypeSelected = false;
            switch (SelectedType)
            {
                case DIEnum.CONFIGTYPE_GENERIC:
                    TabGenericFileLoaderEnabled = true;
                    TabGenericFileLoaderSelected = true;
                    break;
                case DIEnum.CONFIGTYPE_MIROVEL:
                    TabMirovelDBEnabled = true;
                    TabMirovelDBSelected = true;
                    break;
                case DIEnum.CONFIGTYPE_FOLDERTOQUEUE:
                    TabFolderToQueueEnabled = true;
                    TabFolderToQueueSelected = true;
                    break;
                case DIEnum.CONFIGTYPE_UPLOAD:
                    TabUploadEnabled = true;
                    TabUploadSelected = true;
                    break;
                case DIEnum.CONFIGTYPE_DOWNLOAD:
                    TabDownloadEnabled = true;
                    TabDownloadSelected = true;
                    break;
                case DIEnum.CONFIGTYPE_SYNCHRONIZATION:
                    TabSynchronizationEnabled = true;
                    TabSynchronizationSelected = true;
                    break;
            }
        }
        #endregion

        #region Build the configuration of each kind
        /// <summary>
        /// Shared folder passwords stay as typed: GenericDataExtracter and FolderUCViewModel use
        /// them as stored.
        /// </summary>
        private GenericConfig BuildGenericConfig()
        {
            // Combines the folder step's naming and deletion choices with the file format options
            // from the loader step.
            GenericConfig genericConfig = new GenericConfig
            {
                UseSameName = FolderUCViewModel.UseSameName,
                DeleteImportedFile = FolderUCViewModel.DeleteImportedFile,
                FileExtension = GenericFileLoaderUCViewModel.FileExtension,
                IsCsvWithHeader = GenericFileLoaderUCViewModel.IsCsvWithHeader,
                CsvSeparator = GenericFileLoaderUCViewModel.CsvSeparator
            };
            // When imported files are not named as in the source, the name is taken from the
            // metadata XPath and the chosen identifier's text. With no identifier selected,
            // FileXName stays null.
            if (!genericConfig.UseSameName)
            {
                genericConfig.FileXPath = FolderUCViewModel.DocumentPathConfiguration.MetatadataXPath;
                genericConfig.FileXName = FolderUCViewModel.DocumentPathConfiguration.SelectedIdentifier?.Text;
            }
            // Each folder row becomes one SharedFolder. Its remote settings are copied even when
            // UseRemoteFolder is false.
            foreach (SharedFolderConfiguration folder in FolderUCViewModel.FolderConfigurations)
            {
                genericConfig.SharedFolders.Add(new SharedFolder
                {
                    Value = folder.FolderPath,
                    IncludeSubFolders = folder.IncludeSubfolder,
                    UseRemoteFolder = folder.ConnectToNetworkFolder,
                    RemoteFolderSettings = new RemoteFolderParams
                    {
                        Domain = folder.NetworkConfigDomain,
                        Login = folder.NetworkConfigUsername,
                        Password = folder.NetworkConfigPassword
                    }
                });
            }

            // The metadata file is kept with the configuration, so that editing can show it again.
            using (MemoryStream stream = new MemoryStream())
            {
                // This requires the metadata step to have loaded a document, since Initialize sets
                // xmlDocument to null. The bytes land in Configuration.FileData before
                // SaveAndClose runs, because this method is evaluated as its argument.
                MetadataUCViewModel.xmlDocument.Save(stream);
                Configuration.FileData = stream.ToArray();
            }
            return genericConfig;
        }

        /// <summary>
        /// Passwords stay as typed: the Mirovel steps load them as stored, and the SQL Server
        /// connection string uses the stored password.
        /// </summary>
        private MirovelConfig BuildMirovelConfig()
        {
            // The database type and the database name "Document" are fixed; only the server,
            // credentials and port come from the database step.
            return new MirovelConfig
            {
                DbConfig = new DbConfig
                {
                    DataBaseType = DIEnum.DatabaseType.SqlServer,
                    ServerName = MirovelDBUCViewModel.ServerName,
                    Database = "Document",
                    UserName = MirovelDBUCViewModel.UserName,
                    Password = MirovelDBUCViewModel.Password,
                    UseCredentials = !string.IsNullOrEmpty(MirovelDBUCViewModel.UserName) && !string.IsNullOrEmpty(MirovelDBUCViewModel.Password),
                    Port = MirovelDBUCViewModel.Port
                },
                DocumentsServerPath = MirovelRFUCViewModel.DocumentsPath,
                UseRemoteFolder = MirovelRFUCViewModel.RequiresAuthentication,
                RemoteFolderParams = MirovelRFUCViewModel.RequiresAuthentication ? new RemoteFolderParams
                {
                    Domain = MirovelRFUCViewModel.Domain,
                    Login = MirovelRFUCViewModel.UserName,
                    Password = MirovelRFUCViewModel.Password
                } : null,
                RootPaths = MirovelParametersUCViewModel.RootPathsConfigurations.Where(p => !string.IsNullOrEmpty(p.FolderPath)).Select(p => new RootPath { Path = p.FolderPath }).ToList(),
                DocPaths = MirovelParametersUCViewModel.DocPathsConfigurations.Where(p => !string.IsNullOrEmpty(p.FolderPath)).Select(p => new MirovelConfig.DocPath { Value = p.FolderPath, StartWith = p.OptionCheckbox ? "true" : "false" }).ToList(),
                ImportFromDate = MirovelParamUCViewModel.StartDate?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ImportToDate = MirovelParamUCViewModel.EndDate?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// The API key is encrypted as DMSHelper.AddDocumentToQueue reads it (through
        /// PortalConfig.GetPortalConfigByApiKey) and the share password as DataExtracter and
        /// FolderToQueueUCViewModel.LoadConfig read it.
        /// </summary>
        private FolderToQueueConfig BuildFolderToQueueConfig()
        {
            // Each folder row becomes one ConfigurationFolder. Its API key and share password are
            // encrypted and then Base64-encoded so they fit in the XML serialization.
            FolderToQueueConfig folderToQueueConfig = new FolderToQueueConfig();
            foreach (FolderToQueueUCViewModel.CustomSharedFolderConfiguration folder in FolderToQueueUCViewModel.FolderConfigurations)
            {
                // The login stored with the API key comes from the row's UsernameApikey field, not
                // from the network user name.
                folderToQueueConfig.Configurations.Add(new ConfigurationFolder
                {
                    ApiKey = Convert.ToBase64String(Encryption.Encrypt(folder.ApiKey, "ENCRYPTION_KEY_PLACEHOLDER")),
                    Login = folder.UsernameApikey,
                    SharedFolder = new SharedFolderConfig
                    {
                        Value = folder.FolderPath,
                        UseRemoteFolder = folder.ConnectToNetworkFolder,
                        RemoteFolderSettings = new RemoteFolderParams
                        {
                            Domain = folder.NetworkConfigDomain,
                            Login = folder.NetworkConfigUsername,
                            Password = Convert.ToBase64String(Encryption.Encrypt(folder.NetworkConfigPassword, "<encryption-key>"))
                        }
                    }
                });
            }
            return folderToQueueConfig;
        }

        /// <summary>
        /// The share password is encrypted as DataExtracter and UploadUCViewModel read it.
        /// </summary>
        private UploadConfig BuildUploadConfig()
        {
            // An upload configuration has a single local folder, paired with the chosen portal
            // folder's path and id plus the automatic upload schedule.
            return new UploadConfig
            {
                PortalFolder = UploadUCViewModel.PortalFolderPath,
                PortalFolderId = UploadUCViewModel.PortalFolderId,
                SharedFolder = new SharedFolderConfig
                {
                    Value = UploadUCViewModel.LocalFolder.FolderPath,
                    UseRemoteFolder = UploadUCViewModel.LocalFolder.ConnectToNetworkFolder,
                    RemoteFolderSettings = new RemoteFolderParams
                    {
                        Domain = UploadUCViewModel.LocalFolder.NetworkConfigDomain,
                        Login = UploadUCViewModel.LocalFolder.NetworkConfigUsername,
                        Password = Convert.ToBase64String(Encryption.Encrypt(UploadUCViewModel.LocalFolder.NetworkConfigPassword, "<encryption-key>"))
                    }
                },
                AutomaticUpload = new AutomaticUploadConfig
                {
                    FrequencyType = UploadUCViewModel.FrequencyType,
                    FrequencyValue = UploadUCViewModel.FrequencyValue,
                    IsEnabled = UploadUCViewModel.IsChecked
                }
            };
        }

        /// <summary>
        /// The share password is encrypted as DownloadDataImporter and DownloadUCViewModel read it.
        /// </summary>
        private DownloadConfig BuildDownloadConfig()
        {
            // Same layout as upload, plus the flag that decides whether metadata are exported with
            // the downloaded files.
            return new DownloadConfig
            {
                PortalFolder = DownloadUCViewModel.PortalFolderPath,
                IdPortalFolder = DownloadUCViewModel.PortalFolderId,
                IsMetadataExported = DownloadUCViewModel.IsMetadataExported,
                SharedFolder = new SharedFolderConfig
                {
                    Value = DownloadUCViewModel.LocalFolder.FolderPath,
                    UseRemoteFolder = DownloadUCViewModel.LocalFolder.ConnectToNetworkFolder,
                    RemoteFolderSettings = new RemoteFolderParams
                    {
                        Domain = DownloadUCViewModel.LocalFolder.NetworkConfigDomain,
                        Login = DownloadUCViewModel.LocalFolder.NetworkConfigUsername,
                        Password = Convert.ToBase64String(Encryption.Encrypt(DownloadUCViewModel.LocalFolder.NetworkConfigPassword, "ENCRYPTION_KEY_PLACEHOLDER"))
                    }
                },
                AutomaticDownload = new AutomaticDownloadConfig
                {
                    FrequencyType = DownloadUCViewModel.FrequencyType,
                    FrequencyValue = DownloadUCViewModel.FrequencyValue,
                    IsEnabled = DownloadUCViewModel.IsChecked
                }
            };
        }

        /// <summary>
        /// The share password is encrypted as DataExtracter and SynchronizationUCViewModel read it.
        /// </summary>
        private SynchronizationConfig BuildSynchronizationConfig()
        {
            // Same layout as upload, with the portal folder id stored as IdPortalFolder and the
            // automatic synchronization schedule.
            return new SynchronizationConfig
            {
                PortalFolder = SynchronizationUCViewModel.PortalFolderPath,
                IdPortalFolder = SynchronizationUCViewModel.PortalFolderId,
                SharedFolder = new SharedFolderConfig
                {
                    Value = SynchronizationUCViewModel.LocalFolder.FolderPath,
                    UseRemoteFolder = SynchronizationUCViewModel.LocalFolder.ConnectToNetworkFolder,
                    RemoteFolderSettings = new RemoteFolderParams
                    {
                        Domain = SynchronizationUCViewModel.LocalFolder.NetworkConfigDomain,
                        Login = SynchronizationUCViewModel.LocalFolder.NetworkConfigUsername,
                        Password = Convert.ToBase64String(Encryption.Encrypt(SynchronizationUCViewModel.LocalFolder.NetworkConfigPassword, "<encryption-key>"))
                    }
                },
                AutomaticSynchronization = new AutomaticSynchronizationConfig
                {
                    FrequencyType = SynchronizationUCViewModel.FrequencyType,
                    FrequencyValue = SynchronizationUCViewModel.FrequencyValue,
                    IsEnabled = SynchronizationUCViewModel.IsChecked
                }
            };
        }
        #endregion

        #region Save
        /// <summary>
        /// Serializes the built configuration and saves it with its first import in one
        /// transaction, then goes back to the configuration list. An edited configuration gets a
        /// new import only when its metadata mapping changed.
        /// </summary>
        private void SaveAndClose<T>(T typedConfig, MappingConfiguration mappingConfiguration) where T : class
        {
            try
            {
                // Shows the wait cursor for the whole save; the finally block restores it, even
                // after the early return on a taken name.
                Mouse.OverrideCursor = Cursors.Wait;
                Configuration.ConfigName = ConfigurationName;
                Configuration.ConfigType = SelectedType;
                // The configuration is serialized with its concrete type T, which is the same type
                // Initialize uses to read it back for this kind.
                Configuration.ByteArrayConfig = ObjectXMLSerializer<T>.ObjectToByteArray(typedConfig);
                // A new configuration always gets an import, even Mirovel with a null mapping.
                // When editing, only a mapping differs: a non-generic kind passes null and gets
                // none, while a generic one gets one when no mapping was loaded or the new mapping
                // is not equal to it.
                bool addImport = !EditMode || (mappingConfiguration != null && (WizardConfiguration.MappingConfiguration == null || !mappingConfiguration.IsEqual(WizardConfiguration.MappingConfiguration)));

                // The transaction runs on the shared connection that AddImportFcAndMetadatas also
                // uses for its inserts.
                MySqlTransaction transaction = Utility.MySqlConnectionInstance.BeginTransaction();
                try
                {
                    // The name is checked again inside the transaction, because the type step's
                    // check ran earlier. A refusal rolls back and shows the same message as the
                    // type step.
                    if (!SaveConfiguration(Configuration, previousConfigurationName))
                    {
                        transaction.Rollback();
                        ShowError(Resource.DataImporterUI_Wizard_ConfigurationNameAlreadyUser);
                        return;
                    }
                    if (addImport)
                    {
                        // AddImport runs first and returns the new ImportID. All categories and
                        // metadata written for this kind then belong to that import.
                        AddImportFcAndMetadatas(Configuration.ConfigType, AddImport(Configuration), mappingConfiguration);
                    }
                    // The list page opens only after the commit succeeds; on any failure the
                    // wizard stays open with its values.
                    transaction.Commit();
                }
                catch
                {
                    // Rethrowing sends the failure to the outer handler, which logs it with the
                    // configuration name and shows the saving error.
                    transaction.Rollback();
                    throw;
                }

                (Application.Current.MainWindow as DataImporterUI.MainWindow).mainFrame.NavigationService.Navigate(new Uri(LeftMenuViewModel.pageRules, UriKind.RelativeOrAbsolute));
            }
            catch (Exception ex)
            {
                LogManager.Error(string.Format("Error saving configuration {0}", Configuration?.ConfigName), GetType(), ex);
                ShowError(Resource.DataImporterUI_Wizard_SavingConfigurationError);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Inserts a new import for the configuration and gives its id.
        /// </summary>
        private static int AddImport(Configuration configuration)
        {
            // Utility.AddImport gives back the inserted import, and only its id is kept.
            return Utility.AddImport(configuration).ImportID;
        }

        /// <summary>
        /// Inserts the configuration (ConfigID 0; it gets its new id) or updates the stored one.
        /// A name that differs from previousName and is used by another configuration is refused:
        /// nothing is written and false is returned.
        /// </summary>
        public static bool SaveConfiguration(Configuration configuration, string previousName)
        {
            // Uses the same rule as DoTypeNext: a name unchanged from previousName is never
            // queried.
            if (configuration.ConfigName != previousName && DbAccess.ConfigurationExists(configuration.ConfigName, Utility.MySqlConnectionInstance))
            {
                return false;
            }
            // A positive ConfigID means the configuration is stored, so it is updated; otherwise
            // it is inserted.
            if (configuration.ConfigID > 0)
            {
                DbAccess.UpdateConfiguration(configuration);
            }
            else
            {
                DbAccess.InsertConfiguration(configuration);
            }
            return true;
        }

        /// <summary>
        /// Writes the filing categories and metadata a new import of the configuration kind reads,
        /// laid out as UctDashboard copies them to the next imports: a portal category and a source
        /// category mapped together, and for each metadata a portal metadata (no XPath) mapped with
        /// a source metadata (its name, XPath, type and settings). Generic takes its categories and
        /// metadata from the mapping; folder to queue and synchronization get their fixed pair;
        /// upload and download get the category pair only (their extracters read the source
        /// category); Mirovel gets its categories from the mapping CSV files when the service starts.
        /// </summary>
        public static void AddImportFcAndMetadatas(int configType, int importId, MappingConfiguration mappingConfiguration)
        {
            // Every insert below shares this connection, which lets SaveAndClose's transaction
            // cover them all.
            MySqlConnection connection = Utility.MySqlConnectionInstance;
            switch (configType)
            {
                case DIEnum.CONFIGTYPE_GENERIC:
                    {
                        // The portal category is named after the portal document type id, and the
                        // source category gets a new GUID. The mapping then links the source
                        // category to the portal one.
                        int fcIndexing = DbAccess.InsertFilingCategory(mappingConfiguration.IdPortalDocType.ToString(), importId, connection);
                        int fcDocument = DbAccess.InsertFilingCategory(Guid.NewGuid().ToString(), importId, connection);
                        DbAccess.InsertMappingFilingCategory(fcDocument, fcIndexing, connection);
                        foreach (ModelMetadata modelMetadata in mappingConfiguration.ModelListIndex)
                        {
                            // Each mapped field becomes a pair: a portal metadata named by the
                            // portal index id with an empty XPath, and a source metadata with the
                            // field's name, XPath and type, linked together.
                            int mdIndexing = DbAccess.InsertMetadata(modelMetadata.PortalIndex.Id, fcIndexing.ToString(), null, "", importId, connection);
                            int mdDocument = DbAccess.InsertMetadata(modelMetadata.Name, fcDocument.ToString(), null, modelMetadata.XmlPath, importId, connection, modelMetadata.MetadataSetting?.Type);
                            // Settings rows are written only when settings exist and are not
                            // empty. A null setting also passes a null type in the insert above.
                            if (modelMetadata.MetadataSetting != null && !modelMetadata.MetadataSetting.IsNullOrEmpty())
                            {
                                DbAccess.InsertMetadataSettings(mdDocument, modelMetadata.MetadataSetting.DateFormat, modelMetadata.MetadataSetting.DecimalSeparator, modelMetadata.MetadataSetting.GroupNumeric, connection);
                            }
                            DbAccess.InsertMappingMetadata(mdIndexing, mdDocument, connection);
                        }
                        break;
                    }
                case DIEnum.CONFIGTYPE_FOLDERTOQUEUE:
                    // Folder to queue gets a source category "FilingToQueue" with a "Login"
                    // metadata, and synchronization gets "Synchronization" with "Type". A Mirovel
                    // configuration matches no case and gets nothing here.
                    AddImportFixedFcAndMetadata(importId, "FilingToQueue", "Login", connection);
                    break;
                case DIEnum.CONFIGTYPE_SYNCHRONIZATION:
                    AddImportFixedFcAndMetadata(importId, "Synchronization", "Type", connection);
                    break;
                case DIEnum.CONFIGTYPE_UPLOAD:
                    // Passing null as the metadata name writes the category pair only.
                    AddImportFixedFcAndMetadata(importId, "Upload", null, connection);
                    break;
                case DIEnum.CONFIGTYPE_DOWNLOAD:
                    AddImportFixedFcAndMetadata(importId, "Download", null, connection);
                    break;
            }
        }

        /// <summary>
        /// A portal category with a new GUID mapped with the named source category and, when a
        /// metadata name is given, a metadata pair the same way.
        /// </summary>
        private static void AddImportFixedFcAndMetadata(int importId, string documentCategory, string documentMetadata, MySqlConnection connection)
        {
            // The portal side gets a GUID name and the source side gets the fixed category name.
            // InsertMappingFilingCategory takes the source id first and the portal id second, as
            // in the generic case.
            int fcIndexing = DbAccess.InsertFilingCategory(Guid.NewGuid().ToString(), importId, connection);
            int fcDocument = DbAccess.InsertFilingCategory(documentCategory, importId, connection);
            DbAccess.InsertMappingFilingCategory(fcDocument, fcIndexing, connection);
            if (documentMetadata != null)
            {
                // The portal metadata gets a GUID name and an empty XPath, while the source
                // metadata gets the given name and a null XPath.
                int mdIndexing = DbAccess.InsertMetadata(Guid.NewGuid().ToString(), fcIndexing.ToString(), null, "", importId, connection);
                int mdDocument = DbAccess.InsertMetadata(documentMetadata, fcDocument.ToString(), null, null, importId, connection);
                DbAccess.InsertMappingMetadata(mdIndexing, mdDocument, connection);
            }
        }
        #endregion
    }
}
