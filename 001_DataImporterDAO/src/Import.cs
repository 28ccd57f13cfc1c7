/*
 * Holds one import's name, start and end dates, status, payload and configuration, and raises
 * PropertyChanged so a bound view can follow changes. Setting either date also raises a change for
 * ImportName, because with IsDefaultImportName the name is built from those dates and the two
 * template strings. The payload has two forms: SerializedImport, which XmlSerializer skips, and
 * ByteArrayImport, which has no such attribute. Dispose and Clone affect only the two payload
 * references and the object's own fields.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;
using System.Linq.Expressions;
namespace DataImporterDAO
{
    public class Import : INotifyPropertyChanged, ICloneable, IDisposable
    {
        public int ImportID { get; set; }
        public string ImportName
        {
            get
            {
                // With a default name the start part replaces the stored name, and the end part
                // is appended to the returned name only, so repeated reads give the same name.
                if (IsDefaultImportName)
                {
                    // Example: template "Import " plus a start date gives "Import " followed by
                    // the short date, a space and the long time, all in the current culture's
                    // format.
                    if (ImportStartDate.HasValue)
                        importName = $"{ImportNameFromTemplate}{ImportStartDate?.ToShortDateString()} {ImportStartDate?.ToLongTimeString()}";

                    if (ImportEndDate.HasValue)
                        return $"{importName}{(string.IsNullOrWhiteSpace(ImportNameToTemplate) ? " - " : ImportNameToTemplate)}{ImportEndDate?.ToShortDateString()} {ImportEndDate?.ToLongTimeString()}";
                }

                return importName;
            }
            set
            {
                // When IsDefaultImportName is true and a start date is set, the next read
                // overwrites this stored value.
                importName = value;
                OnPropertyChanged("ImportName");
            }
        }
        public bool IsDefaultImportName { get; set; }
        public string ImportNameFromTemplate { get; set; }
        public string ImportNameToTemplate { get; set; }
        string importName;
        public DateTime? ImportStartDate
        {
            get { return importStartDate; }
            set {                
                importStartDate = value;
                OnPropertyChanged("ImportStartDate");
                // The name is derived from the start date, so without this second notification a
                // bound view would keep showing the old name.
                OnPropertyChanged("ImportName");
            }
        }        
        DateTime? importStartDate;        

        public DateTime? ImportEndDate
        {
            get { return importEndDate; }
            set
            {
                importEndDate = value;                
                OnPropertyChanged("ImportEndDate");
                // Same reason as for the start date: the end part of a default name depends on
                // this value.
                OnPropertyChanged("ImportName");
            }
        }
        DateTime? importEndDate;

        public int ImportStatus
        {
            get { return importStatus; }
            set {
                importStatus = value;
                OnPropertyChanged("ImportStatus");
            }
        }
        int importStatus;

        /// <summary>
        /// XmlSerializer leaves this property out, so only ByteArrayImport can carry the payload
        /// through XML.
        /// </summary>
        [XmlIgnore]
        public Object SerializedImport { get; set; }

        private byte[] _byteArrayImport;
        public byte[] ByteArrayImport
        {
            get { return _byteArrayImport; }
            set { _byteArrayImport = value; }
        }

        public Configuration Configuration { get; set; }

        /// <summary>
        /// to disable delete icon in human entry form
        /// </summary>
        public Visibility VisibilityDeleteImportCommand
        {
            get { return visibilityDeleteImportCommand; }
            set
            {
                visibilityDeleteImportCommand = value;                
                OnPropertyChanged("VisibilityDeleteImportCommand");
            }
        }
        /// <summary>
        /// Starts Hidden, so the delete command stays hidden until a caller makes it visible.
        /// </summary>
        Visibility visibilityDeleteImportCommand = Visibility.Hidden;
        
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {            
            // No subscribers means nothing to notify, so the event is raised only when a handler
            // is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        // Shallow copy: referenced objects are shared with the clone.
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public void Dispose()
        {
            // set the import to null to let the GC to do garbage-collecting
            SerializedImport = null;
            // Goes through the property setter, which raises no notification.
            ByteArrayImport = null;
        }
    }
}
