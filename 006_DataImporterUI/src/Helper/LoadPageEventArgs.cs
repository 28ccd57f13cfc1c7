using System;

namespace DataImporterUI.Helper
{
    /// <summary>
    /// Carries the relative path of the page the main frame must show, e.g.
    /// "Views/Pages/Home.xaml".
    /// </summary>
    public class LoadPageEventArgs : EventArgs
    {
        public LoadPageEventArgs(string pagePath)
        {
            PagePath = pagePath;
        }

        public string PagePath { get; private set; }
    }
}
