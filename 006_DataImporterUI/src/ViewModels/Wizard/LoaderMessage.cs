namespace DataImporterUI.ViewModels.Wizard
{
    /// <summary>
    /// Message sent through the messenger to show or hide a loader with its text.
    /// </summary>
    public class LoaderMessage
    {
        /// <summary>
        /// True while the work is running
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Text shown under the loader
        /// </summary>
        public string Message { get; set; }
    }
}
