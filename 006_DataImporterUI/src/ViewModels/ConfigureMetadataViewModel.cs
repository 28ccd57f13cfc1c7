/*
 * Lets the user set how one metadata field, identified by its XPath, is typed and parsed: its
 * type, date format, decimal separator and number grouping symbol. The constructor builds the
 * choice lists, looks up existing settings (first among the pending metadata configurations, then
 * in the wizard configuration when in edit mode), and applies defaults before overriding them with
 * what it finds. The visibility properties are derived from the selected type and the chosen
 * symbols, and each setter raises change notifications for the visibilities that depend on it.
 * When validation passes, the settings go out on the default Messenger with the token
 * "SelectedMetadataSettings" and the window closes. A space grouping symbol is shown as a
 * localized label but stored as a single space.
 */
using System.Windows;
using DataImporterUI.ViewModels.Wizard;
using DICommon;
using DICommon.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DataImporterDAO;

namespace DataImporterUI.ViewModels
{
    public class ConfigureMetadataViewModel : ViewModelBase
    {
        private string _selectedDateFormat;
        private string _selectedDecimalSymbolVar;

        /// <summary>
        /// Storage form of the space grouping symbol; it is swapped with the localized label on
        /// load and again on save.
        /// </summary>
        private const string groupingSymbolSpaceStoredInDB = " ";

        public ConfigureMetadataViewModel(string metadataXPath)
        {
            try
            {
                MetadataXPath = metadataXPath;
                ValidateCommand = new RelayCommand<Window>(DoValidateCommand);

                MetadataTypesList = new ObservableCollection<MetadataType>();
                MetadataTypesList.Add(new MetadataType { Id = (int)DIEnum.MetadataTypeEnum.STRING, Name = Resource.DateImporter_TypeString });
                MetadataTypesList.Add(new MetadataType { Id = (int)DIEnum.MetadataTypeEnum.INTEGER, Name = Resource.DateImporter_TypeNumeric });
                MetadataTypesList.Add(new MetadataType { Id = (int)DIEnum.MetadataTypeEnum.DECIMAL, Name = Resource.DateImporter_TypeDecimal });
                MetadataTypesList.Add(new MetadataType { Id = (int)DIEnum.MetadataTypeEnum.DATE, Name = Resource.DateImporter_TypeDate });
                // Replaces the list with a copy sorted by the localized names, so the display
                // order depends on the resource strings.
                this.MetadataTypesList = new ObservableCollection<MetadataType>(MetadataTypesList.OrderBy(x => x.Name));

                NumberGroupingSymbolList = new ObservableCollection<MetadataType>();
                // Grouping entries are matched by Name only, on load and in the same-symbols
                // check, so their Id plays no part in the code shown.
                NumberGroupingSymbolList.Add(new MetadataType { Id = (int)DIEnum.MetadataTypeEnum.DATE, Name = "." });
                NumberGroupingSymbolList.Add(new MetadataType { Id = (int)DIEnum.MetadataTypeEnum.DATE, Name = "," });
                NumberGroupingSymbolList.Add(new MetadataType { Id = (int)DIEnum.MetadataTypeEnum.DATE, Name = Resource.DateImporter_GroupingSymbolSpace });

                // Pending settings for this XPath take priority; a null result falls through to
                // the saved wizard configuration below.
                var selectedMetadataSettings = MetadataUCViewModel.MetadataConfigurations.Where(x => x.MetatadataXPath == metadataXPath).FirstOrDefault()?.MetadataSetting;
                if (selectedMetadataSettings == null && MainScreenViewModel.EditMode)
                {
                    // This fallback is read only in edit mode, so a new configuration starts from
                    // the defaults.
                    selectedMetadataSettings = MainScreenViewModel.WizardConfiguration?.Metadatas?.Where(x => x.MetadataXPath == metadataXPath)?.FirstOrDefault()?.MetadataSettings;
                }

                //Set default values
                SelectedMetadataType = MetadataTypesList.Where(x => x.Id == (int)DIEnum.MetadataTypeEnum.STRING).FirstOrDefault();
                // The date format is not cleared when the type changes, so this default stays in
                // place and is sent on save even for non-date types.
                SelectedDateFormat = "dd/MM/yyyy";

                //Load saved metadata settings
                if (selectedMetadataSettings != null)
                {
                    // The type must be set before the symbols, because the type setter clears both
                    // of them; setting it afterwards would erase the loaded values.
                    SelectedMetadataType = MetadataTypesList.Where(x => x.Id == (int)selectedMetadataSettings.Type).FirstOrDefault();
                    if (!string.IsNullOrEmpty(selectedMetadataSettings.DateFormat))
                    {
                        SelectedDateFormat = selectedMetadataSettings.DateFormat;
                    }
                    SelectedDecimalSymbol = selectedMetadataSettings.DecimalSeparator;

                    // The stored space is turned back into the label before matching; a null
                    // GroupNumeric matches no entry and leaves no grouping symbol selected.
                    SelectedNumberGroupingSymbol = NumberGroupingSymbolList.Where(x => x.Name == selectedMetadataSettings?.GroupNumeric?.Replace(groupingSymbolSpaceStoredInDB, Resource.DateImporter_GroupingSymbolSpace)).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Any exception during construction is logged and reported, and the view model is
                // still returned with whatever state was set before the failure.
                LogManager.Error("An error occurred while loading configurations", GetType(), ex);
                MessageBox.Show(Resource.DataImporter_ErrorLoadingConfigurationsList, Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public string MetadataXPath { get; set; }

        public string SelectedDateFormat
        {
            get
            {
                return _selectedDateFormat;
            }
            set
            {
                _selectedDateFormat = value;
                // The mandatory-format error depends on this value, so its visibility must be
                // re-evaluated as well.
                RaisePropertyChanged("SelectedDateFormat");
                RaisePropertyChanged("DateFormatMandatoryErrorMessageVisibility");
            }
        }

        public string SelectedDecimalSymbol
        {
            get
            {
                return _selectedDecimalSymbolVar;
            }
            set
            {
                // Compared as plain text with the grouping symbol's Name in
                // SameSymbolsErrorMessageVisibility.
                _selectedDecimalSymbolVar = value;
                RaisePropertyChanged("SelectedDecimalSymbol");
                RaisePropertyChanged("SameSymbolsErrorMessageVisibility");
            }
        }

        private ObservableCollection<MetadataType> metadataTypesList;
        public ObservableCollection<MetadataType> MetadataTypesList
        {
            get
            {
                return metadataTypesList;
            }
            set
            {
                metadataTypesList = value;
                RaisePropertyChanged("MetadataTypesList");
            }
        }

        private MetadataType selectedMetadataType;
        public MetadataType SelectedMetadataType
        {
            get
            {
                return selectedMetadataType;
            }
            set
            {
                // List items are shared references, so reselecting the same entry (for example the
                // STRING default when the saved type is STRING) skips the reset below.
                if (selectedMetadataType != value)
                {
                    selectedMetadataType = value;
                    // The symbols apply only to some types, so switching type clears them; with no
                    // grouping symbol selected, the same-symbols error is hidden.
                    SelectedNumberGroupingSymbol = null;
                    SelectedDecimalSymbol = String.Empty;
                    RaisePropertyChanged("SelectedMetadataType");
                    RaisePropertyChanged("NumberGroupingSymbolVisibility");
                    RaisePropertyChanged("DateFormatVisibility");
                    RaisePropertyChanged("DecimalSymbolVisibility");
                    RaisePropertyChanged("DateFormatMandatoryErrorMessageVisibility");
                }
            }
        }

        private ObservableCollection<MetadataType> numberGroupingSymbolList;
        public ObservableCollection<MetadataType> NumberGroupingSymbolList
        {
            get
            {
                return numberGroupingSymbolList;
            }
            set
            {
                numberGroupingSymbolList = value;
                RaisePropertyChanged("NumberGroupingSymbolList");
                RaisePropertyChanged("SameSymbolsErrorMessageVisibility");
            }
        }
        private MetadataType selectedNumberGroupingSymbol;
        public MetadataType SelectedNumberGroupingSymbol
        {
            get
            {
                return selectedNumberGroupingSymbol;
            }
            set
            {
                selectedNumberGroupingSymbol = value;
                RaisePropertyChanged("SelectedNumberGroupingSymbol");
                RaisePropertyChanged("SameSymbolsErrorMessageVisibility");
            }
        }

        /// <summary>
        /// Shown for INTEGER and DECIMAL. Like the other type-based getters, this reads
        /// SelectedMetadataType.Id and so relies on a type being selected.
        /// </summary>
        public Visibility NumberGroupingSymbolVisibility
        {
            get
            {
                if (SelectedMetadataType.Id == (int)DIEnum.MetadataTypeEnum.INTEGER || SelectedMetadataType.Id == (int)DIEnum.MetadataTypeEnum.DECIMAL)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility DateFormatVisibility
        {
            get
            {
                if (SelectedMetadataType.Id == (int)DIEnum.MetadataTypeEnum.DATE)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shown only for DECIMAL, so an INTEGER field offers a grouping symbol but no decimal
        /// separator.
        /// </summary>
        public Visibility DecimalSymbolVisibility
        {
            get
            {
                if (SelectedMetadataType.Id == (int)DIEnum.MetadataTypeEnum.DECIMAL)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public RelayCommand<Window> ValidateCommand { get; set; }

        public void DoValidateCommand(Window win)
        {
            // Saving is blocked while the decimal and grouping symbols are identical or a DATE
            // type has no date format.
            if (SameSymbolsErrorMessageVisibility == Visibility.Collapsed && DateFormatMandatoryErrorMessageVisibility == Visibility.Collapsed)
            {
                // The grouping label is converted back to the stored space; if no grouping symbol
                // is selected, GroupNumeric is null.
                MetadataSetting metadataSettings = new MetadataSetting
                {
                    Type = (DIEnum.MetadataTypeEnum)SelectedMetadataType.Id,
                    DateFormat = SelectedDateFormat,
                    DecimalSeparator = SelectedDecimalSymbol,
                    GroupNumeric = SelectedNumberGroupingSymbol?.Name.Replace(Resource.DateImporter_GroupingSymbolSpace, groupingSymbolSpaceStoredInDB),
                    MetatadataXPath = MetadataXPath
                };
                // Receivers registered for the "SelectedMetadataSettings" token get the settings;
                // the window closes only after sending, so on failed validation it stays open with
                // the error shown.
                Messenger.Default.Send(new NotificationMessage<MetadataSetting>(metadataSettings, "SelectedMetadataSettings"));
                win.Close();
            }
        }

        public string SameSymbolsErrorMessage
        {
            get
            {
                // Fills the message template with the lowercased names of the two symbol fields.
                return String.Format(Resource.DataImporter_MetadataSettings_IncorrectSymbols,
                    Resource.DataImporter_MetadataSettings_DecimalSymbol.ToLower(), Resource.DataImporter_MetadataSettings_GroupingSymbolNumber.ToLower());
            }
        }

        public Visibility SameSymbolsErrorMessageVisibility
        {
            get
            {
                // Compares against the displayed Name: a decimal "," with grouping "," is shown as
                // an error, while a space grouping symbol is compared as its label, not as " ".
                if (SelectedNumberGroupingSymbol != null && SelectedDecimalSymbol == SelectedNumberGroupingSymbol.Name)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility DateFormatMandatoryErrorMessageVisibility
        {
            get
            {
                // An error only for the DATE type with a null or empty format; other types ignore
                // the format.
                if (SelectedMetadataType.Id == (int)DIEnum.MetadataTypeEnum.DATE && string.IsNullOrEmpty(SelectedDateFormat))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
    }
}
