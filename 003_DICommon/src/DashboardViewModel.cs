/*
 * Holds the live state of a two-stage document job, extraction then import, for a WPF dashboard:
 * counters, status messages, button states, step sizes for the round progress gauges, and
 * time-left estimates. Worker tasks report progress by setting the counters and calling
 * AddDIMessage, and they call SuspendOrStopTreatement between documents. That call blocks while
 * SuspendImport is true and throws once TokenSource is cancelled, which happens when StopImport is
 * set. A System.Timers.Timer, started and stopped through StartTimer and StopTimer, calls
 * timer_Tick each interval to advance TimeSpent and recompute the estimates. Most setters raise
 * PropertyChanged with the literal property name, and some also notify the computed properties
 * that depend on them.
 */
using DataImporterDAO;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace DICommon
{
    using GalaSoft.MvvmLight;
    using Newtonsoft.Json;

    /// <summary>
    /// These attributes tell XmlSerializer about GenericConfig and MirovelConfig so that instances
    /// of those types can be written and read wherever this class is serialized with XML.
    /// </summary>
    [XmlInclude(typeof(GenericConfig))]
    [XmlInclude(typeof(MirovelConfig))]
    public class DashboardViewModel : ViewModelBase, INotifyPropertyChanged, IDisposable, ICloneable
    {
        /// <summary>
        /// Time format for dashboard gui
        /// </summary>
        private const string TimeFormat = "dd\\.hh\\:mm\\:ss";

        /// <summary>
        /// Timer to update time left gui
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public System.Timers.Timer Timer;

        /// <summary>
        /// Backing field for ImportID; its setter never stores zero.
        /// </summary>
        private int importID;
        /// <summary>
        /// Start of the whole job; CalculateTotalTimeSpent measures wall-clock time from it, and
        /// does nothing while it is null.
        /// </summary>
        private DateTime? importStartDate;

        /// <summary>
        /// Nb docs to extract
        /// </summary>
        public int _nbDocsTotal;

        /// <summary>
        /// Nb docs extracted OK
        /// </summary>
        private int _nbDocsExtracted;

        /// <summary>
        /// Nb docs extracted in error
        /// </summary>
        private int _nbDocsErrorExtraction;

        /// <summary>
        /// Nb docs to import
        /// </summary>
        private int _nbDocstoImportTotal;

        /// <summary>
        /// Nb docs imported
        /// </summary>
        private int _nbDocsImported;

        /// <summary>
        /// Nb docs in error
        /// </summary>
        private int _nbDocsErrorImport;

        /// <summary>
        /// The extraction status starts as an empty message, while _importState starts as null;
        /// readers use ?. on both.
        /// </summary>
        private DIMessage _extractionState = new DIMessage();
        private DIMessage _importState;
        /// <summary>
        /// Lock shared only by the NbDocsImported and NbDocsErrorImport setters; the getters and
        /// every other counter read and write without it.
        /// </summary>
        private object _lock = new object();
        private bool _startSynchronizationExtraction;

        private bool _startSynchronizationUploadImport;

        private bool _importFinished;

        /// <summary>
        /// End extraction flag 
        /// </summary>
        private bool _endExtraction;

        /// <summary>
        /// End submitting document for import flag
        /// </summary>
        private bool _endImport;

        /// <summary>
        /// Token to cancel Extract and Import Task
        /// </summary>
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// Task of document import
        /// </summary>
        [JsonIgnore]
        public Task ImportTask;

        /// <summary>
        /// Task of document extraction
        /// </summary>
        [JsonIgnore]
        public Task ExtractionTask;

        /// <summary>
        /// Token to cancel Serialize Task
        /// </summary>
        private CancellationTokenSource _serializerTokenSource;

        /// <summary>
        /// Task of serialize task
        /// </summary>
        [JsonIgnore]
        public Task SerializerTask;

        /// <summary>
        /// Default button state: New and Start are enabled, Stop is disabled, and the time labels
        /// are hidden until set otherwise.
        /// </summary>
        private bool _btnNewImportEnable = true;
        private string _btnStartImportTooltip = Resources.Resource.DataImporterUI_ButtonStartTooltip;
        private string _btnStartImportContent = Resources.Resource.DataImporterUI_ButtonStartContent;
        private string _btnStopImportTooltip = Resources.Resource.DataImporterUI_ButtonStopTooltip;
        private string _btnStopImportContent = Resources.Resource.DataImporterUI_ButtonStopContent;
        private bool _btnStartImportEnable = true;
        private bool _btnStopImportEnable;
        private Visibility _btnStartStopVisibilty;
        private Visibility _labelTimeVisibility = Visibility.Hidden;
        private bool _startImport;
        private bool _suspendImport;
        /// <summary>
        /// RestartImport starts as true; nothing in this class reads it.
        /// </summary>
        private bool _restartImport = true;
        private bool _stopImport;
        /// <summary>
        /// Both gauge step sizes start at DIConst.LabelsStep and are replaced as soon as a total is
        /// assigned through AngularNbDocsTotal or AngularNbDocstoImportTotal.
        /// </summary>
        private int _extractionStep = DIConst.LabelsStep;
        private int _importStep = DIConst.LabelsStep;

        /// <summary>
        /// double value for calculating ExtractionStep and AngularNbDocsTotal
        /// </summary>
        private double _tempStep;

        /// <summary>
        /// value for angular progree bar value
        /// </summary>
        private int _angularNbDocsTotal = 1;

        /// <summary>
        /// value for angular progree bar value
        /// </summary>
        private int _angularnbDocstoImportTotal = 1;

        /// <summary>
        /// document extraction time left
        /// </summary>
        private TimeSpan _extractTimeLeft;

        /// <summary>
        /// document import time left
        /// </summary>
        private TimeSpan _importTimeLeft;

        /// <summary>
        /// Import time spent
        /// </summary>
        private TimeSpan _timeSpent;

        /// <summary>
        /// Total time spent
        /// </summary>
        private TimeSpan _totalTimeSpent;

        /// <summary>
        /// Wraps IntPtr.Zero with ownsHandle set to true; Dispose(bool) releases it exactly once.
        /// </summary>
        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);
        private bool disposed;

        // constructor
        public DashboardViewModel()
        {
            // The timer is created stopped; StartTimer and the resume path of SuspendImport start
            // it.
            Timer = new System.Timers.Timer();
            this.Timer.Interval = DIConst.RefreshInterval; //refresh time left in GUI  every seconde
            // Removing a handler that is not attached does nothing, so this pair leaves exactly
            // one timer_Tick subscription after construction.
            this.Timer.Elapsed -= new ElapsedEventHandler(this.timer_Tick);
            this.Timer.Elapsed += new ElapsedEventHandler(this.timer_Tick);
        }

        /// <summary>
        /// Gets extraction collection.
        /// </summary>
        public ObservableCollection<DIMessage> DIExtractionMessages { get; set; } = new ObservableCollection<DIMessage>();

        /// <summary>
        /// Gets import collection.
        /// </summary>
        public ObservableCollection<DIMessage> DIImportMessages { get; set; } = new ObservableCollection<DIMessage>();

        /// <summary>
        /// The setter ignores zero and unchanged values and raises no notification, so an ID set
        /// once can only be replaced by another non-zero ID.
        /// </summary>
        public int ImportID
        {
            get
            {
                return importID;
            }

            set
            {
                if (value != 0 && importID != value)
                {
                    importID = value;
                }
            }
        }

        /// <summary>
        /// Plain storage with no notification; TotalTimeSpent is refreshed from it on each tick.
        /// </summary>
        public DateTime? ImportStartDate
        {
            get
            {
                return importStartDate;
            }

            set
            {
                importStartDate = value;
            }
        }

        #region document total
        public int NbDocsTotal
        {
            get
            {
                // The reported total is never below the documents already handled. For example,
                // with a stored total of 5, 4 extracted and 3 in error, the getter returns 7.
                int realValue = this._nbDocsTotal;

                // a document is added to nbDocsTotal if a PieceObfuscator exists after the extraction,
                // nbDocsTotal value is not up to date, use NbDocsExtracted instead
                if (realValue < this.NbDocsExtracted + this.NbDocsErrorExtraction)
                {
                    realValue = this.NbDocsExtracted + this.NbDocsErrorExtraction;
                }

                return realValue;
            }

            set
            {
                if (this._nbDocsTotal != value)
                {
                    this._nbDocsTotal = value;
                    // Assigning the gauge total also recomputes ExtractionStep, so the gauge scale
                    // follows every change of the raw total.
                    AngularNbDocsTotal = value;
                    this.OnPropertyChanged("NbDocsTotal");
                    this.OnPropertyChanged("NbDocsToExtract");
                }
            }
        }

        /// <summary>
        /// Read-only and never negative; it has no field of its own and is refreshed by the
        /// notifications that the counter setters raise.
        /// </summary>
        public int NbDocsToExtract
        {
            get
            {
                var nbDocsToExtract = this.NbDocsTotal - this.NbDocsExtracted - this.NbDocsErrorExtraction;

                if (nbDocsToExtract < 0)
                {
                    nbDocsToExtract = 0;
                }

                return nbDocsToExtract;
            }
        }

        /// <summary>
        /// The notifications are raised even when the value does not change, so a repeated set
        /// still refreshes NbDocsToExtract and the gauge.
        /// </summary>
        public int NbDocsExtracted
        {
            get
            {
                return this._nbDocsExtracted;
            }

            set
            {
                if (this._nbDocsExtracted != value)
                {
                    this._nbDocsExtracted = value;
                }

                this.OnPropertyChanged("NbDocsExtracted");
                this.OnPropertyChanged("AngularNbDocsExtracted");
                this.OnPropertyChanged("NbDocsToExtract");
            }
        }

        /// <summary>
        /// Besides its own name, the setter notifies the summed gauge value and the remaining
        /// count, which both include errors.
        /// </summary>
        public int NbDocsErrorExtraction
        {
            get
            {
                return this._nbDocsErrorExtraction;
            }

            set
            {
                // Each change, whatever its size or direction, lowers NbDocstoImportTotal by
                // exactly one. The decrement reads the floored getter value and writes it back
                // through the setter, which also rescales the import gauge.
                if (this._nbDocsErrorExtraction != value)
                {
                    this._nbDocsErrorExtraction = value;
                    // a document is added to nbDocsTotal if a PieceObfuscator exists after the extraction,
                    // set counter back to its previous value
                    NbDocstoImportTotal--;
                }

                this.OnPropertyChanged("NbDocsErrorExtraction");
                this.OnPropertyChanged("AngularNbDocsExtracted");
                this.OnPropertyChanged("NbDocsToExtract");
            }
        }

        /// <summary>
        /// Remaining documents to import, computed from the floored total minus imported and failed
        /// documents, and clamped at zero.
        /// </summary>
        public int NbDocstoImport
        {
            get
            {
                var nbDocsToImport = this.NbDocstoImportTotal - this.NbDocsImported - this.NbDocsErrorImport;

                if (nbDocsToImport < 0)
                {
                    nbDocsToImport = 0;
                }

                return nbDocsToImport;
            }
        }

        /// <summary>
        /// Like NbDocsTotal, the getter floors the stored total at imported plus failed. For
        /// example, stored 10, 8 imported, 4 in error gives 12.
        /// </summary>
        public int NbDocstoImportTotal
        {
            get
            {
                int realValue = this._nbDocstoImportTotal;
                if (realValue < this.NbDocsImported + this.NbDocsErrorImport)
                {
                    realValue = this.NbDocsImported + this.NbDocsErrorImport;
                }

                return realValue;
            }

            set
            {
                if (this._nbDocstoImportTotal != value)
                {
                    this._nbDocstoImportTotal = value;
                    AngularNbDocstoImportTotal = value;
                    this.OnPropertyChanged("NbDocstoImportTotal");
                    this.OnPropertyChanged("NbDocstoImport");
                }
            }
        }

        /// <summary>
        /// Import counters may be written from several worker threads, so the write and its three
        /// notifications happen under _lock.
        /// </summary>
        public int NbDocsImported
        {
            get
            {
                return this._nbDocsImported;
            }

            set
            {
                // The lock also serialises the notifications, so PropertyChanged handlers for
                // import counters never run concurrently with each other.
                lock (this._lock)
                {
                    if (this._nbDocsImported != value)
                    {
                        this._nbDocsImported = value;
                    }

                    this.OnPropertyChanged("NbDocsImported");
                    this.OnPropertyChanged("AngularNbDocsImported");
                    this.OnPropertyChanged("NbDocstoImport");
                }
            }
        }

        public int NbDocsErrorImport
        {
            get
            {
                return this._nbDocsErrorImport;
            }

            set
            {
                lock (this._lock)
                {
                    if (this._nbDocsErrorImport != value)
                    {
                        this._nbDocsErrorImport = value;
                    }

                    this.OnPropertyChanged("NbDocsErrorImport");
                    this.OnPropertyChanged("AngularNbDocsImported");
                    this.OnPropertyChanged("NbDocstoImport");
                }
            }
        }
        #endregion

        #region Message

        /// <summary>
        /// Both state setters notify even when the same instance is assigned again, which lets
        /// callers refresh a message they changed in place.
        /// </summary>
        public DIMessage ExtractionState
        {
            get
            {
                return this._extractionState;
            }

            set
            {
                if (this._extractionState != value)
                {
                    this._extractionState = value;
                }

                this.OnPropertyChanged("ExtractionState");
            }
        }

        public DIMessage ImportState
        {
            get
            {
                return this._importState;
            }

            set
            {
                if (this._importState != value)
                {
                    this._importState = value;
                }

                this.OnPropertyChanged("ImportState");
            }
        }
        #endregion

        /// <summary>
        /// Exposed as StartSynchronizationUploadExtraction but stored in
        /// _startSynchronizationExtraction; always notifies.
        /// </summary>
        public bool StartSynchronizationUploadExtraction
        {
            get
            {
                return this._startSynchronizationExtraction;
            }

            set
            {
                if (this._startSynchronizationExtraction != value)
                {
                    this._startSynchronizationExtraction = value;
                }

                this.OnPropertyChanged("StartSynchronizationUploadExtraction");
            }
        }

        public bool StartSynchronizationUploadImport
        {
            get
            {
                return this._startSynchronizationUploadImport;
            }

            set
            {
                if (this._startSynchronizationUploadImport != value)
                {
                    this._startSynchronizationUploadImport = value;
                }

                this.OnPropertyChanged("StartSynchronizationUploadImport");
            }
        }

        /// <summary>
        /// Same pattern as the other flags: it stores the value when it changes and always
        /// notifies.
        /// </summary>
        public bool ImportFinished
        {
            get
            {
                return this._importFinished;
            }

            set
            {
                if (this._importFinished != value)
                {
                    this._importFinished = value;
                }

                this.OnPropertyChanged("ImportFinished");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether End extraction flag 
        /// </summary>
        public bool EndExtraction
        {
            get
            {
                return this._endExtraction;
            }

            set
            {
                if (this._endExtraction != value)
                {
                    this._endExtraction = value;
                }

                this.OnPropertyChanged("EndExtraction");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether End the submit of import flag 
        /// </summary>
        public bool EndImport
        {
            get
            {
                return this._endImport;
            }

            set
            {
                if (this._endImport != value)
                {
                    this._endImport = value;
                }

                this.OnPropertyChanged("EndImport");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Skip Extraction
        /// </summary>
        public bool SkipExtraction { get; set; }

        /// <summary>
        /// Gets or sets TokenSource
        /// </summary>
        [JsonIgnore]
        public CancellationTokenSource TokenSource
        {
            get
            {
                return this._tokenSource;
            }

            set
            {
                this._tokenSource = value;
            }
        }

        /// <summary>
        /// Gets or sets SerializerTokenSource
        /// </summary>
        [JsonIgnore]
        public CancellationTokenSource SerializerTokenSource
        {
            get
            {
                return this._serializerTokenSource;
            }

            set
            {
                this._serializerTokenSource = value;
            }
        }

        #region Buttons
        /// <summary>
        /// Button properties store and notify on every set without comparing, so bindings refresh
        /// even for repeated values.
        /// </summary>
        public bool BtnNewImportEnable
        {
            get
            {
                return this._btnNewImportEnable;
            }

            set
            {
                this._btnNewImportEnable = value;
                this.OnPropertyChanged("BtnNewImportEnable");
            }
        }

        public string BtnStartImportTooltip
        {
            get
            {
                return this._btnStartImportTooltip;
            }

            set
            {
                this._btnStartImportTooltip = value;
                this.OnPropertyChanged("BtnStartImportTooltip");
            }
        }

        public string BtnStartImportContent
        {
            get
            {
                return this._btnStartImportContent;
            }

            set
            {
                this._btnStartImportContent = value;
                this.OnPropertyChanged("BtnStartImportContent");
            }
        }

        public string BtnStopImportTooltip
        {
            get
            {
                return this._btnStopImportTooltip;
            }

            set
            {
                this._btnStopImportTooltip = value;
                this.OnPropertyChanged("BtnStopImportTooltip");
            }
        }

        public string BtnStopImportContent
        {
            get
            {
                return this._btnStopImportContent;
            }

            set
            {
                this._btnStopImportContent = value;
                this.OnPropertyChanged("BtnStopImportContent");
            }
        }

        public bool BtnStartImportEnable
        {
            get
            {
                return this._btnStartImportEnable;
            }

            set
            {
                this._btnStartImportEnable = value;
                this.OnPropertyChanged("BtnStartImportEnable");
            }
        }

        public bool BtnStopImportEnable
        {
            get
            {
                return this._btnStopImportEnable;
            }

            set
            {
                this._btnStopImportEnable = value;
                this.OnPropertyChanged("BtnStopImportEnable");
            }
        }

        public Visibility BtnStartStopVisibilty
        {
            get
            {
                return this._btnStartStopVisibilty;
            }

            set
            {
                this._btnStartStopVisibilty = value;
                this.OnPropertyChanged("BtnStartStopVisibilty");
            }
        }

        public Visibility LabelTimeVisibility
        {
            get
            {
                return this._labelTimeVisibility;
            }

            set
            {
                this._labelTimeVisibility = value;
                this.OnPropertyChanged("LabelTimeVisibility");
            }
        }
        #endregion

        #region Import
        /// <summary>
        /// Stored flag with notification only; setting it starts nothing by itself.
        /// </summary>
        public bool StartImport
        {
            get
            {
                return this._startImport;
            }

            set
            {
                if (this._startImport != value)
                {
                    this._startImport = value;
                }

                this.OnPropertyChanged("StartImport");
            }
        }
        /// <summary>
        /// The setter raises no notification.
        /// </summary>
        public bool RestartImport
        {
            get
            {
                return this._restartImport;
            }

            set
            {
                this._restartImport = value;
            }
        }

        /// <summary>
        /// The setter drives the Suspend/Continue toggle, and it does not notify for SuspendImport
        /// itself. When Start is disabled, any stage not already Ended, including a null
        /// ImportState, is set to Stopping. Otherwise it switches between the suspended and running
        /// states shown below.
        /// </summary>
        public bool SuspendImport
        {
            get
            {
                return this._suspendImport;
            }

            set
            {
                this._suspendImport = value;
                // A disabled Start button is handled as a stop in progress, so only the status
                // texts change and the timer is left alone.
                if (this.BtnStartImportEnable == false)
                {
                    if (this.ExtractionState?.Message != Resources.Resource.DataImporterUI_Status_Ended)
                    {
                        this.ExtractionState = new DIMessage(DIEnum.ReportAction.None, Resources.Resource.DataImporterUI_Status_Stopping);
                    }

                    if (this.ImportState?.Message != Resources.Resource.DataImporterUI_Status_Ended)
                    {
                        this.ImportState = new DIMessage(DIEnum.ReportAction.None, Resources.Resource.DataImporterUI_Status_Stopping);
                    }
                }
                else
                {
                    // The tooltip records which role the button currently shows, so the timer is
                    // stopped and the caption swapped only when the button really shows Suspend. A
                    // repeated suspend changes nothing but the status texts.
                    if (_suspendImport)
                    {
                        if (this.BtnStartImportTooltip == Resources.Resource.DataImporterUI_ButtonSuspendTooltip)
                        {
                            StopTimer();
                            this.BtnStartImportTooltip = Resources.Resource.DataImporterUI_ButtonContinueTooltip;
                            this.BtnStartImportContent = Resources.Resource.DataImporterUI_ButtonContinueContent;
                        }

                        if (this.ExtractionState?.Message == Resources.Resource.DataImporterUI_Status_InProgress)
                        {
                            this.ExtractionState = new DIMessage(DIEnum.ReportAction.None, Resources.Resource.DataImporterUI_Status_Suspended);
                        }

                        if (this.ImportState?.Message == Resources.Resource.DataImporterUI_Status_InProgress)
                        {
                            this.ImportState = new DIMessage(DIEnum.ReportAction.None, Resources.Resource.DataImporterUI_Status_Suspended);
                        }
                    }
                    else
                    {
                        // Resuming restarts the timer only if the button shows Continue. Only
                        // stages marked Suspended go back to InProgress, and Ended or Stopping
                        // states are kept.
                        if (this.BtnStartImportTooltip == Resources.Resource.DataImporterUI_ButtonContinueTooltip)
                        {
                            StartTimer();
                            this.BtnStartImportTooltip = Resources.Resource.DataImporterUI_ButtonSuspendTooltip;
                            this.BtnStartImportContent = Resources.Resource.DataImporterUI_ButtonSuspendContent;
                        }

                        if (this.ExtractionState?.Message == Resources.Resource.DataImporterUI_Status_Suspended)
                        {
                            this.ExtractionState = new DIMessage(DIEnum.ReportAction.None, Resources.Resource.DataImporterUI_Status_InProgress);
                        }

                        if (this.ImportState?.Message == Resources.Resource.DataImporterUI_Status_Suspended)
                        {
                            this.ImportState = new DIMessage(DIEnum.ReportAction.None, Resources.Resource.DataImporterUI_Status_InProgress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting false only stores the flag. Setting true updates the buttons, clears the
        /// suspension and, while either stage is unfinished, stops the timer and cancels
        /// TokenSource.
        /// </summary>
        public bool StopImport
        {
            get
            {
                return this._stopImport;
            }

            set
            {
                this._stopImport = value;
                if (this._stopImport)
                {
                    // Start and Stop are both enabled here while New is disabled.
                    this.BtnNewImportEnable = false;
                    this.BtnStartImportEnable = true;
                    this.BtnStopImportEnable = true;
                    // Start is already enabled at this point, so this takes the resume branch of
                    // SuspendImport. A worker blocked in SuspendTreatement is released and then
                    // reaches StopTreatement, which sees the cancellation. If the button showed
                    // Continue, the timer is restarted here and stopped again just below.
                    this.SuspendImport = false;
                    // Cancellation is skipped only when both stages have already ended, so
                    // finished tasks do not get a cancelled token.
                    if (!EndExtraction || !EndImport)
                    {
                        StopTimer();
                        if (TokenSource != null)
                        {

                            TokenSource.Cancel();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets value for Time Left to extract
        /// </summary>
        public string ExtractTimeLeft
        {
            get
            {
                return this._extractTimeLeft.ToString();
            }

            set
            {
                // The value must be text that TimeSpan.Parse accepts, otherwise a FormatException
                // propagates. Negative spans are stored as zero, and the getter returns the
                // invariant form such as "00:03:00".
                if (TimeSpan.Parse(value) < TimeSpan.Zero)
                {
                    this._extractTimeLeft = TimeSpan.Zero;
                }
                else
                {
                    this._extractTimeLeft = TimeSpan.Parse(value);
                }

                this.OnPropertyChanged("ExtractTimeLeft");
            }
        }

        /// <summary>
        /// Gets or sets value for Time Left to import
        /// </summary>
        public string ImportTimeLeft
        {
            get
            {
                return this._importTimeLeft.ToString();
            }

            set
            {
                if (TimeSpan.Parse(value) < TimeSpan.Zero)
                {
                    this._importTimeLeft = TimeSpan.Zero;
                }
                else
                {
                    this._importTimeLeft = TimeSpan.Parse(value);
                }

                this.OnPropertyChanged("ImportTimeLeft");
            }
        }

        /// <summary>
        /// Gets or sets value for time spent
        /// </summary>
        public string TimeSpent
        {
            get
            {
                return this._timeSpent.ToString();
            }

            set
            {
                // Holds the seconds counted by timer_Tick. The setter raises no notification, and
                // a text that cannot be parsed throws.
                this._timeSpent = TimeSpan.Parse(value);
            }
        }

        /// <summary>
        /// Gets or sets value for time spent
        /// </summary>
        public string TotalTimeSpent
        {
            get
            {
                return this._totalTimeSpent.ToString();
            }

            set
            {
                // CalculateTotalTimeSpent passes text like "01.02:03:04"
                // (days.hours:minutes:seconds), which TimeSpan.Parse reads back, and the getter
                // returns it in the invariant form "1.02:03:04".
                this._totalTimeSpent = TimeSpan.Parse(value);
                this.OnPropertyChanged("TotalTimeSpent");
            }
        }

        /// <summary>
        /// GUI proprety for step extraction
        /// </summary>
        public int ExtractionStep
        {
            get
            {
                return this._extractionStep;
            }

            set
            {
                this._extractionStep = value;
                this.OnPropertyChanged("ExtractionStep");
            }
        }

        /// <summary>
        /// GUI proprety for step import
        /// </summary>
        public int ImportStep
        {
            get
            {
                return this._importStep;
            }

            set
            {
                this._importStep = value;
                this.OnPropertyChanged("ImportStep");
            }
        }
        #endregion

        /// <summary>
        /// Gets angular Nb Docs Extracted
        /// </summary>
        public int AngularNbDocsExtracted
        {
            // Documents handled so far, successes plus errors; the NbDocsExtracted and
            // NbDocsErrorExtraction setters notify it.
            get
            {
                return NbDocsExtracted + NbDocsErrorExtraction;
            }
        }

        /// <summary>
        /// Gets angular Nb Docs Imported
        /// </summary>
        public int AngularNbDocsImported
        {
            get
            {
                return NbDocsImported + NbDocsErrorImport;
            }
        }

        /// <summary>
        /// Gets or sets nb documents to extract
        /// </summary>
        public int AngularNbDocsTotal
        {
            get
            {
                return this._angularNbDocsTotal;
            }

            set
            {
                if (this._angularNbDocsTotal != value)
                {
                    // Zero or negative totals are stored as 1 with a step of 1, which keeps the
                    // gauge's maximum positive.
                    if (value <= 0)
                    {
                        this._angularNbDocsTotal = 1;
                        this.ExtractionStep = 1;
                    }
                    else
                    {
                        // The step is about a tenth of the total, rounded to one significant
                        // digit, for example 57 gives 6, 470 gives 50 and 36000 gives 4000.
                        // Math.Round rounds halves to even, so 450 gives 40 and 2500 gives 200.
                        // Totals of 10 or less use a step of 1. _tempStep is scratch space shared
                        // with the import gauge setter.
                        if (value > 10)
                        {
                            this._tempStep = value / 10.0;
                            if (this._tempStep < 10.0)
                            {
                                this.ExtractionStep = (int)Math.Round(this._tempStep / 1, 0);
                            }
                            else if (this._tempStep < 100.0)
                            {
                                // Covers totals from 100 to 999; for example 100 gives 10.0, then
                                // 1, so the step is 10.
                                this.ExtractionStep = (int)Math.Round(this._tempStep / 10, 0) * 10;
                            }
                            else if (this._tempStep >= 100.0 && this._tempStep < 1000.0)
                            {
                                this.ExtractionStep = (int)Math.Round(this._tempStep / 100, 0) * 100;
                            }
                            else if (this._tempStep >= 1000.0)
                            {
                                this.ExtractionStep = (int)Math.Round(this._tempStep / 1000, 0) * 1000;
                            }
                        }
                        else
                        {
                            this.ExtractionStep = 1;
                        }

                        this._angularNbDocsTotal = value;
                    }

                    this.OnPropertyChanged("AngularNbDocsTotal");
                    this.OnPropertyChanged("ExtractionStep");
                }
            }
        }

        /// <summary>
        /// Gets or sets nb documents to import
        /// </summary>
        public int AngularNbDocstoImportTotal
        {
            get
            {
                // Floored the same way as NbDocstoImportTotal so the gauge maximum never falls
                // below the documents already handled.
                int realValue = this._angularnbDocstoImportTotal;
                if (realValue < this.NbDocsImported + this.NbDocsErrorImport)
                {
                    realValue = this.NbDocsImported + this.NbDocsErrorImport;
                }

                return realValue;
            }

            set
            {
                // The comparison uses the floored getter and not the field, so a value equal to
                // the current floor is ignored.
                if (this.AngularNbDocstoImportTotal != value)
                {
                    if (value <= 0)
                    {
                        this._angularnbDocstoImportTotal = 1;
                        this.ImportStep = 1;
                    }
                    else
                    {
                        if (value > 10)
                        {
                            // Same step rule as AngularNbDocsTotal; for example a total of 1234
                            // gives 123.4, then 1.234, then 1, so the step is 100.
                            this._tempStep = value / 10.0;
                            if (this._tempStep < 10.0)
                            {
                                this.ImportStep = (int)Math.Round(this._tempStep / 1, 0);
                            }
                            else if (this._tempStep < 100.0)
                            {
                                this.ImportStep = (int)Math.Round(this._tempStep / 10, 0) * 10;
                            }
                            else if (this._tempStep >= 100.0 && this._tempStep < 1000.0)
                            {
                                this.ImportStep = (int)Math.Round(this._tempStep / 100, 0) * 100;
                            }
                            else if (this._tempStep >= 1000.0)
                            {
                                this.ImportStep = (int)Math.Round(this._tempStep / 1000, 0) * 1000;
                            }
                        }
                        else
                        {
                            this.ImportStep = 1;
                        }

                        this._angularnbDocstoImportTotal = value;
                    }

                    this.OnPropertyChanged("AngularNbDocstoImportTotal");
                    this.OnPropertyChanged("ImportStep");
                }
            }
        }

        /// <summary>
        /// Add message to display on dashboard
        /// </summary>
        /// <param name="dIMessage">message to display</param>
        public void AddDIMessage(DIMessage dIMessage)
        {
            // Any exception, including a null message text or a missing configuration, is logged
            // and swallowed, so a failing report never stops a worker.
            try
            {
                // if OperationCanceled, we need not to write the message because it could be a timing problem related to cancel
                if (dIMessage.Message.Contains(Resources.Resource.DataImporter_OperationCanceledException))
                {
                    return;
                }

                // if User interative true
                if (Environment.UserInteractive)
                {
                    // When interactive, the change is run synchronously on the UI dispatcher
                    // because the collections are bound to the view. Without a user session, the
                    // lists are changed on the calling thread.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        if (dIMessage.ReportAction == DIEnum.ReportAction.Extraction)
                        {
                            this.DIExtractionMessages.Add(dIMessage);
                            // Each list keeps at most MaxDIMessages entries, so adding one more
                            // drops the oldest. For example, with a cap of 100, the 101st message
                            // removes the first. Messages whose ReportAction is neither Extraction
                            // nor ImportDMSAccess are not stored.
                            if (this.DIExtractionMessages.Count > DIConfig.DIConfigInstance.MaxDIMessages)
                            {
                                this.DIExtractionMessages.RemoveAt(0);
                            }
                        }
                        else if (dIMessage.ReportAction == DIEnum.ReportAction.ImportDMSAccess)
                        {
                            this.DIImportMessages.Add(dIMessage);
                            if (this.DIImportMessages.Count > DIConfig.DIConfigInstance.MaxDIMessages)
                            {
                                this.DIImportMessages.RemoveAt(0);
                            }
                        }
                    }));
                }
                else
                {
                    if (dIMessage.ReportAction == DIEnum.ReportAction.Extraction)
                    {
                        this.DIExtractionMessages.Add(dIMessage);
                        if (this.DIExtractionMessages.Count > DIConfig.DIConfigInstance.MaxDIMessages)
                        {
                            this.DIExtractionMessages.RemoveAt(0);
                        }
                    }
                    else if (dIMessage.ReportAction == DIEnum.ReportAction.ImportDMSAccess)
                    {
                        this.DIImportMessages.Add(dIMessage);
                        if (this.DIImportMessages.Count > DIConfig.DIConfigInstance.MaxDIMessages)
                        {
                            this.DIImportMessages.RemoveAt(0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Error("Exception when adding DIMessage", typeof(DashboardViewModel), e);
            }
        }

        /// <summary>
        /// Suspend process if flag is true
        /// </summary>
        public void SuspendTreatement()
        {
            // Blocks the calling worker thread, checking once a second, until SuspendImport is
            // cleared by a resume or by StopImport.
            while (this.SuspendImport)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Stop process if flag is true
        /// </summary>
        public void StopTreatement()
        {
            // TokenSource must be set before workers call this. The exception text is the same
            // resource that AddDIMessage filters out, so the cancellation does not appear as a
            // dashboard message.
            if (this.TokenSource.IsCancellationRequested)
            {
                LogManager.Debug("StopTreatement Import with ID : " + this.ImportID, this.GetType());
                throw new OperationCanceledException(Resources.Resource.DataImporter_OperationCanceledException, this.TokenSource.Token);
            }
        }

        /// <summary>
        /// Suspend or Stop process if flag is true
        /// </summary>
        public void SuspendOrStopTreatement()
        {
            // The order matters: waiting out a suspension first means that a stop issued while
            // suspended, which clears SuspendImport, is seen straight after the wait ends.
            this.SuspendTreatement();
            this.StopTreatement();
        }

        /// <summary>
        /// Method call from Timer 
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the arguments</param>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.CalculateTotalTimeSpent();

                // Nothing is counted before any total is known, so TimeSpent only starts advancing
                // once a stage has documents.
                if (this.NbDocsTotal == 0 && this.NbDocstoImportTotal == 0)
                {
                    return;
                }

                TimeSpan actualTime = TimeSpan.Parse(this.TimeSpent);
                // Each tick adds one second, whatever the configured interval, so TimeSpent counts
                // ticks and leaves out time spent suspended or stopped.
                actualTime = actualTime.Add(new TimeSpan(0, 0, 1));
                this.TimeSpent = actualTime.ToString();

                double extractSeconds = 0;
                double importSeconds = 0;

                if (this.NbDocsExtracted > 0 || this.NbDocsErrorExtraction > 0)
                {
                    if (this.NbDocsExtracted < this.NbDocsTotal && this.AngularNbDocsExtracted < this.NbDocsTotal)
                    {
                        actualTime = TimeSpan.Parse(this.TimeSpent);
                        // The estimate is the average time per handled document multiplied by the
                        // documents remaining. For example, 120 s spent, 35 extracted plus 5
                        // errors, and a total of 100 gives 120 / 40 * 60 = 180 s. The guard above
                        // ensures the divisor is at least 1.
                        extractSeconds = Math.Round(actualTime.TotalSeconds / this.AngularNbDocsExtracted * (this.NbDocsTotal - this.AngularNbDocsExtracted));
                    }
                }

                if (this.NbDocsImported > 0 || this.NbDocsErrorImport > 0)
                {
                    if (this.NbDocsImported < this.NbDocstoImportTotal && this.AngularNbDocsImported < this.NbDocstoImportTotal)
                    {
                        actualTime = TimeSpan.Parse(this.TimeSpent);
                        // Same estimate for the import stage, using the same TimeSpent clock as
                        // extraction.
                        importSeconds = Math.Round(actualTime.TotalSeconds / this.AngularNbDocsImported * (this.NbDocstoImportTotal - this.AngularNbDocsImported));
                    }
                }

                // A stage with nothing handled yet, or already complete, shows zero time left.
                actualTime = TimeSpan.FromSeconds(extractSeconds);
                this.ExtractTimeLeft = actualTime.ToString();

                actualTime = TimeSpan.FromSeconds(importSeconds);
                this.ImportTimeLeft = actualTime.ToString();
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and both estimates are reset to zero instead
                // of keeping stale values.
                LogManager.Error(string.Empty, typeof(DashboardViewModel), ex);
                this.ExtractTimeLeft = TimeSpan.Zero.ToString();
                this.ImportTimeLeft = TimeSpan.Zero.ToString();
            }
        }

        /// <summary>
        /// Wall-clock time since ImportStartDate, so unlike TimeSpent it includes suspended
        /// periods.
        /// </summary>
        private void CalculateTotalTimeSpent()
        {
            if (this.ImportStartDate != null)
            {
                var now = DateTime.Now;

                if (this.ImportStartDate != null)
                {
                    var totalTimeSpent = now.Subtract(this.ImportStartDate.Value);

                    // Formats with TimeFormat, for example 1 day, 2 h, 3 min and 4 s gives
                    // "01.02:03:04".
                    this.TotalTimeSpent = totalTimeSpent.ToString(TimeFormat);
                }
            }
        }

        /// <summary>
        /// method used for cancelling requests from the UI
        /// </summary>
        public void StopTimer()
        {
            // In interactive mode the Stop call runs on the UI dispatcher and this method waits
            // for it; otherwise it runs on the calling thread.
            if (Environment.UserInteractive)
            {
                // if User interative true
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    this.Timer.Stop();
                }));
            }
            else
            {
                this.Timer.Stop();
            }
        }

        /// <summary>
        /// method used for cancelling requests from the UI
        /// </summary>
        public void StartTimer()
        {
            // Mirrors StopTimer; starting an already running timer has no further effect.
            if (Environment.UserInteractive)
            {
                // if User interative true
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    this.Timer.Start();
                }));
            }
            else
            {
                this.Timer.Start();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every notification in this class passes through here with a literal name, so a
        /// misspelled name notifies nothing and raises no error.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Disposes the messages, the timer, both token sources and the two states, then the handle
        /// through Dispose(bool). Only the handle release is guarded by the disposed flag, so the
        /// other steps run again on every call.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in this.DIExtractionMessages)
            {
                item?.Dispose();
            }

            foreach (var item in this.DIImportMessages)
            {
                item?.Dispose();
            }

            this.Timer?.Stop();
            this.Timer?.Dispose();
            this.TokenSource?.Dispose();
            this.SerializerTokenSource?.Dispose();
            this.ImportState?.Dispose();
            this.ExtractionState?.Dispose();
            // SuppressFinalize is called even though no finalizer is declared here, and GC.Collect
            // forces a full collection on every dispose.
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        /// <summary>
        /// Releases the handle only when called with true, and only on the first call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.handle.Dispose();
            }

            disposed = true;
        }

        public object Clone()
        {
            // MemberwiseClone copies the counters and flags, but it shares references such as the
            // timer, tasks, token sources, states, lock and PropertyChanged subscribers with the
            // original. Only the message lists are rebuilt below.
            var res = MemberwiseClone() as DashboardViewModel;

            // clone lists

            res.DIExtractionMessages = new ObservableCollection<DIMessage>();
            // The source list is copied first, then each non-null message is cloned into a new
            // collection, so the clone does not share the message objects and null entries are
            // left out.
            var tempExtractList = new List<DIMessage>(DIExtractionMessages);
            foreach (var item in tempExtractList)
            {
                if (item != null)
                { 
                    res.DIExtractionMessages.Add(item.Clone() as DIMessage);
                }
            }

            var tempImportList = new List<DIMessage>(DIImportMessages);
            res.DIImportMessages = new ObservableCollection<DIMessage>();
            foreach (var item in tempImportList)
            {
                if (item != null)
                { 
                    res.DIImportMessages.Add(item.Clone() as DIMessage);
                }
            }

            return res;
        }
    }
}
