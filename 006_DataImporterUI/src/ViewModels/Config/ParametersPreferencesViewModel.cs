/*
 * Backs the preferences page. The constructor copies the parallel task count, the version limit
 * and the UI culture from DIConfig.DIConfigInstance into text and flag properties. The
 * SaveConfiguration command parses them back, validates them and saves the file. Because the
 * numbers are edited as text, parsing and range checks happen only on save, and an empty version
 * limit stands for the stored value -1. The language is held as six flags, and a save that changes
 * the culture adds a restart notice to the confirmation.
 */
using DICommon;
using DICommon.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace DataImporterUI.ViewModels.Config
{
    internal class ParametersPreferencesViewModel : ViewModelBase
    {
        #region Constants
        /// <summary>
        /// Culture codes written to DIConfig. They are upper case because the loaded culture is
        /// upper-cased before it is matched against them.
        /// </summary>
        private const string langFr = "FR-FR";
        private const string langEn = "EN-GB";
        private const string langIt = "IT-IT";
        private const string langDe = "DE-DE";
        private const string langEs = "ES-ES";
        private const string langPt = "PT-PT";
        #endregion

        #region Properties
        /// <summary>
        /// Starts at "1", which stays in place when no configuration instance exists.
        /// </summary>
        private string _maxParallelTasks = "1";
        /// <summary>
        /// Null until loaded and left null without a configuration; validation treats null like an
        /// empty field.
        /// </summary>
        private string _maxVersionsNumber;
        /// <summary>
        /// Shows either the mandatory-field text or the invalid-value text, depending on which
        /// thread-count check failed.
        /// </summary>
        private string _nbThreadErrorMessage;
        private Visibility _nbMaxVersionsErrorMessageVisibility = Visibility.Collapsed;
        private Visibility _nbThreadErrorMessageVisibility = Visibility.Collapsed;
        /// <summary>
        /// Loading sets one of these flags to true. On save, the first true flag in the order
        /// English, Italian, German, Spanish, Portuguese wins, and none set means French.
        /// </summary>
        private bool isFrenchSelected;
        private bool isEnglishSelected;
        private bool isItalianSelected;
        private bool isGermanSelected;
        private bool isSpanishSelected;
        private bool isPortgueseSelected;
        #endregion

        #region Getters / Setters
        public string MaxParallelTasks
        {
            get
            {
                return _maxParallelTasks;
            }
            set
            {
                if (_maxParallelTasks != value)
                {
                    _maxParallelTasks = value;
                }
                OnPropertyChanged(nameof(MaxParallelTasks));
            }
        }
        
        public string MaxVersionsNumber
        {
            get
            {
                return _maxVersionsNumber;
            }
            set
            {
                if (_maxVersionsNumber != value)
                {
                    _maxVersionsNumber = value;
                }
                OnPropertyChanged(nameof(MaxVersionsNumber));
            }
        }

        public Visibility NbMaxVersionsErrorMessageVisibility
        {
            get
            {
                return _nbMaxVersionsErrorMessageVisibility;
            }
            set
            {
                if (_nbMaxVersionsErrorMessageVisibility != value)
                {
                    // Notifies only on a real change. It also notifies
                    // NbMaxVersionsBorderThickness, which is computed from this value and has no
                    // setter.
                    _nbMaxVersionsErrorMessageVisibility = value;
                    this.RaisePropertyChanged(() => NbMaxVersionsErrorMessageVisibility);
                    this.RaisePropertyChanged(() => NbMaxVersionsBorderThickness);
                }
            }
        }

        public int NbMaxVersionsBorderThickness
        {
            get
            {
                // 1 while the error is Visible, else 0.
                return NbMaxVersionsErrorMessageVisibility == Visibility.Visible ? 1 : 0;
            }
        }

        public Visibility NbThreadErrorMessageVisibility
        {
            get
            {
                return _nbThreadErrorMessageVisibility;
            }
            set
            {
                if (_nbThreadErrorMessageVisibility != value)
                {
                    // Same pattern as the version marker, with NbThreadBorderThickness derived
                    // from it.
                    _nbThreadErrorMessageVisibility = value;
                    this.RaisePropertyChanged(() => NbThreadErrorMessageVisibility);
                    this.RaisePropertyChanged(() => NbThreadBorderThickness);
                }
            }
        }

        public int NbThreadBorderThickness
        {
            get
            {
                return NbThreadErrorMessageVisibility == Visibility.Visible ? 1 : 0;
            }
        }

        public string NbThreadErrorMessage
        {
            get
            {
                return _nbThreadErrorMessage;
            }
            set
            {
                // Set with no equality check, so the notification is raised on every assignment.
                _nbThreadErrorMessage = value;
                this.RaisePropertyChanged(() => NbThreadErrorMessage);
            }
        }

        public bool IsFrenchSelected
        {
            get
            {
                return isFrenchSelected;
            }
            set
            {
                // Setting one flag leaves the other five unchanged.
                isFrenchSelected = value;
                OnPropertyChanged(nameof(IsFrenchSelected));
            }
        }

        public bool IsEnglishSelected
        {
            get
            {
                return isEnglishSelected;
            }
            set
            {
                isEnglishSelected = value;
                OnPropertyChanged(nameof(IsEnglishSelected));
            }
        }

        public bool IsItalianSelected
        {
            get
            {
                return isItalianSelected;
            }
            set
            {
                isItalianSelected = value;
                OnPropertyChanged(nameof(IsItalianSelected));
            }
        }

        public bool IsGermanSelected
        {
            get
            {
                return isGermanSelected;
            }
            set
            {
                isGermanSelected = value;
                OnPropertyChanged(nameof(IsGermanSelected));
            }
        }

        public bool IsSpanishSelected
        {
            get
            {
                return isSpanishSelected;
            }
            set
            {
                isSpanishSelected = value;
                OnPropertyChanged(nameof(IsSpanishSelected));
            }
        }

        public bool IsPortgueseSelected
        {
            get
            {
                return isPortgueseSelected;
            }
            set
            {
                isPortgueseSelected = value;
                OnPropertyChanged(nameof(IsPortgueseSelected));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised through the base class event, the one the view binds to (the event above hides
        /// it and has no subscribers). The string setters above call it even when the value is
        /// unchanged.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ParametersPreferencesViewModel()
        {
            // Loading errors are logged and shown in a message box instead of propagating.
            try
            {
                // Loading configuration
                if (DIConfig.DIConfigInstance != null)
                {
                    MaxParallelTasks = Convert.ToString(DIConfig.DIConfigInstance.MaxParallelTasks);
                    MaxVersionsNumber = Convert.ToString(DIConfig.DIConfigInstance.MaxVersionsNumber);
                }

                // A stored -1 is shown as an empty field. On save, an empty field leaves
                // nbVersionValue at -1, so the value round-trips.
                if (MaxVersionsNumber == "-1")
                {
                    MaxVersionsNumber = string.Empty;
                }

                // Upper-casing lets "en-gb" match EN-GB. A missing configuration or a null, empty
                // or unlisted culture selects French.
                switch (DIConfig.DIConfigInstance?.UICulture != null ? DIConfig.DIConfigInstance.UICulture.ToUpper() : string.Empty) 
                {
                    // Only one flag is set here, so at most one language is selected after
                    // loading.
                    case langEn:
                        IsEnglishSelected = true;
                        break;
                    case langIt:
                        IsItalianSelected = true;
                        break;
                    case langDe:
                        IsGermanSelected = true;
                        break;
                    case langEs:
                        IsSpanishSelected = true;
                        break;
                    case langPt:
                        IsPortgueseSelected = true;
                        break;
                    default:
                        IsFrenchSelected = true;
                        break;
                }

                // Initialize SaveConfiguration command
                SaveConfiguration = new RelayCommand<object>(DoSaveConfiguration, CanSaveConfiguration);
            }
            catch (Exception ex)
            {
                LogManager.Error("An error occurred while loading preferences information from configuration file", GetType(), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporter_ErrorLoadingConfiguration, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region SaveConfigurationCommand
        /// <summary>
        /// Command for saving configuration to file
        /// </summary>
        public ICommand SaveConfiguration { get; set; }

        /// <summary>
        /// Can save configuration to file
        /// </summary>
        /// <param name="tag">not used</param>
        /// <returns>true</returns>
        public bool CanSaveConfiguration(object tag)
        {
            // Always true; every check runs in DoSaveConfiguration.
            return true;
        }

        /// <summary>
        /// Saves configuration to file
        /// </summary>
        /// <param name="parameter">callback parameter passed by RelayCommand (null here)</param>
        public void DoSaveConfiguration(object parameter)
        {
            // All fields are validated before anything is written. A failure shows the markers and
            // leaves DIConfig untouched.
            try
            {
                // Check nb threads
                int nbThreadsValue = 1;
                // Values used when a field is not parsed; -1 is the one that survives to the save,
                // when the version field is empty.
                int nbVersionValue = -1;
                bool isOK = true;

                // An empty count gets the mandatory text. The parse check below is gated on the
                // marker being Collapsed, so it runs only when the field was filled.
                if (string.IsNullOrEmpty(MaxParallelTasks))
                {
                    this.NbThreadErrorMessageVisibility = Visibility.Visible;
                    this.NbThreadErrorMessage = string.Format("{0} {1}", DICommon.Resources.Resource.DataImporter_Field, DICommon.Resources.Resource.DataImporter_FieldMandatory);
                    isOK = false;
                }
                else
                {
                    this.NbThreadErrorMessageVisibility = Visibility.Collapsed;
                }

                if (this.NbThreadErrorMessageVisibility == Visibility.Collapsed)
                {
                    // int.TryParse accepts surrounding whitespace and a sign, so " 3" saves 3,
                    // while "0", "-2" and "abc" get the invalid-value text.
                    if (!int.TryParse(MaxParallelTasks, out nbThreadsValue) || nbThreadsValue < 1)
                    {
                        this.NbThreadErrorMessageVisibility = Visibility.Visible;
                        this.NbThreadErrorMessage = global::DICommon.Resources.Resource.DataImporter_InvalidValue;
                        isOK = false;
                    }
                }

                // Check max version number value 
                if (!string.IsNullOrEmpty(MaxVersionsNumber))
                {
                    // Values of 1 and above pass (DIConfig refuses 0 when it loads). This means -1
                    // can only reach the configuration through an empty field.
                    if (!int.TryParse(MaxVersionsNumber, out nbVersionValue) || nbVersionValue < 1)
                    {
                        // The version marker has no message text of its own; only its visibility
                        // and derived border change.
                        this.NbMaxVersionsErrorMessageVisibility = Visibility.Visible;
                        isOK = false;
                    }
                    else
                    {
                        this.NbMaxVersionsErrorMessageVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // An empty field is valid and clears the marker.
                    this.NbMaxVersionsErrorMessageVisibility = Visibility.Collapsed;
                }

                // A null stored culture counts as French, matching the constructor's default, so
                // keeping French then adds no restart note.
                var oldCulture = DIConfig.DIConfigInstance.UICulture ?? langFr;
                var newCulture = langFr;

                // The first true flag wins in this order; with none set, the culture stays French.
                if (IsEnglishSelected)
                {
                    newCulture = langEn;
                }
                else if (IsItalianSelected)
                {
                    newCulture = langIt;
                }
                else if (IsGermanSelected)
                {
                    newCulture = langDe;
                }
                else if (IsSpanishSelected)
                {
                    newCulture = langEs;
                }
                else if (IsPortgueseSelected)
                {
                    newCulture = langPt;
                }

                // Saving configuration in configuration file
                if (isOK)
                {
                    // Reached only when both numbers passed, so nbThreadsValue is at least 1 and
                    // nbVersionValue is either -1 or at least 1.
                    DIConfig.DIConfigInstance.MaxParallelTasks = nbThreadsValue;
                    DIConfig.DIConfigInstance.MaxVersionsNumber = nbVersionValue;
                    // The culture is stored in the upper-case form of the constants, whatever case
                    // was loaded.
                    DIConfig.DIConfigInstance.UICulture = newCulture;
                    DIConfig.DIConfigInstance.Save();

                    var message = global::DICommon.Resources.Resource.DataImporter_ConfigurationSuccessufulySaved;

                    // The restart note is added only when the culture actually changed. The case
                    // is ignored, as on load.
                    if (!string.Equals(oldCulture, newCulture, StringComparison.OrdinalIgnoreCase))
                    {
                        message += "\n\n" + DICommon.Resources.Resource.DataImporter_PleaseRestartApp;
                    }

                    MessageBox.Show(message, DICommon.Resources.Resource.DataImporterUI_MessageBoxTitleConfirmation, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown. Values already assigned to DIConfig before a
                // failing Save stay in memory.
                LogManager.Error("An error occurred while saving preferences configuration", GetType(), ex);
                MessageBox.Show(DICommon.Resources.Resource.DataImporter_ConfigurationSavingError, DICommon.Resources.Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion
    }
}
