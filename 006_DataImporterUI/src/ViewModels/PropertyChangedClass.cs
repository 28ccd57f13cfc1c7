using System.ComponentModel;

namespace DataImporterUI.ViewModels
{
    /// <summary>
    /// Base class of the plain view models and list rows: raises PropertyChanged for the property
    /// named by the derived class.
    /// </summary>
    public class PropertyChangedClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
