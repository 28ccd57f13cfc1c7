using DataImporterUI.ViewModels.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace DataImporterUI.Pages.Wizard
{
    /// <summary>
    /// Interaction logic for MainScreen.xaml, the configuration wizard
    /// </summary>
    public partial class MainScreen : Page
    {
        private readonly MainScreenViewModel viewModel;
        private bool isInitialized;

        /// <summary>
        /// The view model is built before the controls, so that the step views find the lists it
        /// creates; each step view gets its step view model.
        /// </summary>
        public MainScreen()
        {
            viewModel = new MainScreenViewModel();
            InitializeComponent();
            DataContext = viewModel;
            configMS_GenericFileLoader.DataContext = viewModel.GenericFileLoaderUCViewModel;
            configMS_Metadata.DataContext = viewModel.MetadataUCViewModel;
            configMS_Mapping.DataContext = viewModel.MappingUCViewModel;
            configMS_Folder.DataContext = viewModel.FolderUCViewModel;
            configMS_MirovelDB.DataContext = viewModel.MirovelDBUCViewModel;
            configMS_MirovelRemoteFolder.DataContext = viewModel.MirovelRFUCViewModel;
            configMS_MirovelParameters.DataContext = viewModel.MirovelParamUCViewModel;
            configMS_FolderToQueue.DataContext = viewModel.FolderToQueueUCViewModel;
            configMS_Upload.DataContext = viewModel.UploadUCViewModel;
            configMS_Download.DataContext = viewModel.DownloadUCViewModel;
            configMS_Synchronization.DataContext = viewModel.SynchronizationUCViewModel;
        }

        /// <summary>
        /// The configuration to edit is set after the navigation starts, so it is read once the
        /// page is shown.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isInitialized)
            {
                isInitialized = true;
                viewModel.Initialize();
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            viewModel.Cleanup();
        }
    }
}
