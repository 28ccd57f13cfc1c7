/*
 * Installs a bundled MySQL server as a Windows service on the port and root password the user
 * enters, and binds the validation errors and progress state to the view. The Install command
 * first runs ValidateUI, which sets the error visibility properties. Only when none is visible
 * does a BackgroundWorker run the steps in order: unpack, copy the data folder, write my.ini,
 * create and start the service, set the root password, then restart. Each external step goes
 * through CallProcess, which waits for the process to exit and can throw on a nonzero exit code.
 * On failure the service is stopped and deleted and the error reaches the completion handler; on
 * success the port and password are sent by messenger to ParametersDatabaseViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Windows;
using DICommon;
using DICommon.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using ICommand = System.Windows.Input.ICommand;

namespace DataImporterUI.ViewModels.Config
{
    /// <summary>
    /// Bindings are refreshed through OnPropertyChanged below, which raises the PropertyChanged
    /// event declared in this class.
    /// </summary>
    public class ParametersMySQLViewModel : ViewModelBase, INotifyPropertyChanged
    {
        #region " Private member "

        private string passwordMySql;
        private string confirmPasswordMySql;
        private string loaderContent;

        private string _confirmPasswordErrorMessage;

        /// <summary>
        /// One worker instance serves every click; its handlers are attached once in the
        /// constructor.
        /// </summary>
        private BackgroundWorker _installMySQLWorker = new BackgroundWorker();
        /// <summary>
        /// Nullable so the view can hold an empty field; ValidateUI reports null as a missing port.
        /// Defaults to 3307.
        /// </summary>
        private int? mySqlPort = 3307;

        private System.Windows.Visibility loaderVisibility = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility portErrorMessageVisibility = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _portRangeErrorMessageVisibility = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _passwordErrorMessageVisibility = Visibility.Collapsed;
        private System.Windows.Visibility _confirmPasswordErrorMessageVisibility = Visibility.Collapsed;

        #endregion

        #region " Constructor "

        public ParametersMySQLViewModel()
        {
            InstallMySql = new RelayCommand(DoInstallMySql);

            _installMySQLWorker.DoWork += InstallMySQLWorker_DoWork;
            _installMySQLWorker.RunWorkerCompleted += InstallMySQLWorker_RunWorkerCompleted;
        }

        #endregion

        #region " Public property "

        public int? MySqlPort
        {
            get
            {
                return mySqlPort;
            }

            set
            {
                if (mySqlPort != value)
                {
                    mySqlPort = value;
                }

                OnPropertyChanged("MySqlPort");
            }
        }

        /// <summary>
        /// passwordMySql
        /// </summary>
        public string PasswordMySql
        {
            get
            {
                return passwordMySql;
            }

            set
            {
                if (passwordMySql != value)
                {
                    passwordMySql = value;
                }

                OnPropertyChanged("PasswordMySql");
            }
        }

        /// <summary>
        /// confirmPasswordMySql
        /// </summary>
        public string ConfirmPasswordMySql
        {
            get
            {
                return confirmPasswordMySql;
            }

            set
            {
                if (confirmPasswordMySql != value)
                {
                    confirmPasswordMySql = value;
                }

                OnPropertyChanged("ConfirmPasswordMySql");
                // The confirmation error visibility is only recomputed by ValidateUI, but the view
                // is told to re-read it on each edit of the confirmation field.
                OnPropertyChanged("ConfirmPasswordErrorMessageVisibility");
            }
        }

        /// <summary>
        /// loaderVisibility
        /// </summary>
        public Visibility LoaderVisibility
        {
            get
            {
                return loaderVisibility;
            }

            set
            {
                loaderVisibility = value;
                OnPropertyChanged("LoaderVisibility");
            }
        }

        /// <summary>
        /// loaderContent
        /// </summary>
        public string LoaderContent
        {
            get
            {
                return loaderContent;
            }

            set
            {
                loaderContent = value;
                OnPropertyChanged("LoaderContent");
            }
        }

        /// <summary>
        /// Read-only and derived: 1 when either port error is shown, 0 otherwise. Both port
        /// visibility setters raise its change notification, because it has no setter of its own.
        /// </summary>
        public int PortErrorBorderThickness
        {
            get
            {
                if (PortErrorMessageVisibility != System.Windows.Visibility.Visible && PortRangeErrorMessageVisibility != System.Windows.Visibility.Visible)
                {
                    return 0;
                }

                return 1;
            }
        }

        /// <summary>
        /// Affiche une erreur si le port n'est pas renseigné
        /// </summary>
        public System.Windows.Visibility PortErrorMessageVisibility
        {
            get
            {
                return portErrorMessageVisibility;
            }

            set
            {
                portErrorMessageVisibility = value;
                OnPropertyChanged("PortErrorMessageVisibility");
                OnPropertyChanged("PortErrorBorderThickness");
            }
        }

        /// <summary>
        /// Affiche une erreur si le port n'est pas compris entre 1 et 65 535
        /// </summary>
        public System.Windows.Visibility PortRangeErrorMessageVisibility
        {
            get
            {
                return _portRangeErrorMessageVisibility;
            }

            set
            {
                _portRangeErrorMessageVisibility = value;
                OnPropertyChanged("PortRangeErrorMessageVisibility");
                OnPropertyChanged("PortErrorBorderThickness");
            }
        }

        /// <summary>
        /// Derived like PortErrorBorderThickness, from the password error alone; its setter-side
        /// notification comes from PasswordErrorMessageVisibility.
        /// </summary>
        public int PasswordErrorBorderThickness
        {
            get
            {
                if (PasswordErrorMessageVisibility != Visibility.Visible)
                {
                    return 0;
                }

                return 1;
            }
        }

        public System.Windows.Visibility PasswordErrorMessageVisibility
        {
            get
            {
                return _passwordErrorMessageVisibility;
            }

            set
            {
                _passwordErrorMessageVisibility = value;
                OnPropertyChanged("PasswordErrorMessageVisibility");
                OnPropertyChanged("PasswordErrorBorderThickness");
            }
        }

        /// <summary>
        /// Derived from the confirmation error visibility alone, which raises its change
        /// notification.
        /// </summary>
        public int ConfirmPasswordErrorBorderThickness
        {
            get
            {
                if (ConfirmPasswordErrorMessageVisibility != Visibility.Visible)
                {
                    return 0;
                }

                return 1;
            }
        }

        public Visibility ConfirmPasswordErrorMessageVisibility
        {
            get
            {
                return _confirmPasswordErrorMessageVisibility;
            }

            set
            {
                _confirmPasswordErrorMessageVisibility = value;
                OnPropertyChanged("ConfirmPasswordErrorMessageVisibility");
                OnPropertyChanged("ConfirmPasswordErrorBorderThickness");
                // Also notifies the message text, since ValidateUI may change the text only after
                // setting this visibility.
                OnPropertyChanged("ConfirmPasswordErrorMessage");
            }
        }

        public string ConfirmPasswordErrorMessage
        {
            get
            {
                return _confirmPasswordErrorMessage;
            }

            set
            {
                _confirmPasswordErrorMessage = value;
                OnPropertyChanged("ConfirmPasswordErrorMessage");
            }
        }

        #endregion

        #region " INotifyPropertyChanged "

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region " MySql "

        /// <summary>
        /// InstallMySql
        /// </summary>
        public ICommand InstallMySql { get; set; }

        /// <summary>
        /// Call when the user click on Install
        /// </summary>
        private void DoInstallMySql()
        {
            // A second click during an install is ignored: RunWorkerAsync throws
            // InvalidOperationException while the worker is still busy.
            if (_installMySQLWorker.IsBusy || !ValidateUI())
            {
                return;
            }

            _installMySQLWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a background thread, so the loader properties set here reach the view only
        /// through change notifications. Any step that throws skips all the later steps and goes to
        /// the catch block.
        /// </summary>
        private void InstallMySQLWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                LoaderVisibility = Visibility.Visible;
                LoaderContent = Resource.DataImporter_InstallMySQLInProgress;

                LogManager.Info("Start installing mysql", typeof(ParametersMySQLViewModel), null);

                // ExtractToDirectory throws if any extracted file already exists, so files left by
                // an earlier attempt are removed first.
                if (File.Exists(DIConst.MySQLZipFile))
                {
                    UnzipMySqlfolder();
                }

                CopyDataFolder();

                // Must run before the service is created and started, since mysqld reads my.ini at
                // startup. Its failures stop the installation.
                ModifyMySqlPort();
                // binPath contains escaped inner quotes, so the mysqld path and the
                // --defaults-file path survive spaces. It is passed whole to SC through cmd /c.
                string command = "SC create MySQLDataImporterService start= auto DisplayName= MySQLDataImporterService  binPath= \"" + DIConst.MySQLConfigurationFolder + "\\bin\\mysqld.exe --defaults-file=\\\"" + DIConst.MySQLConfigurationFolder + "\\my.ini\\\" MySQLDataImporterService\"";
                CallProcess(command, true);

                command = "\"" + DIConst.MySQLConfigurationFolder + "\\bin\\mysqld.exe\"  --install MySQLDataImporterService";
                CallProcess(command, true);

                command = "SC START MySQLDataImporterService";
                CallProcess(command, true);

                // Fixed five-second pauses give the service time to start or stop; nothing checks
                // that it is ready before mysqladmin connects.
                Thread.Sleep(5000);
                string mysqlAdmin = Path.Combine(DIConst.MySQLConfigurationFolder, "bin", "mysqladmin.exe");
                // For port 3307 the arguments become "--port=3307 -u root password " followed by
                // the quoted password. mysqladmin runs directly, not through cmd, and the logged
                // form replaces the password with ****.
                string arguments = "--port=" + MySqlPort + " -u root password ";
                CallProcess(mysqlAdmin, arguments + QuoteArgument(PasswordMySql), "\"" + mysqlAdmin + "\" " + arguments + "****", true);

                // Restarted after the root password is set, before success is reported.
                command = "SC STOP MySQLDataImporterService";
                CallProcess(command, true);

                Thread.Sleep(5000);
                command = "SC START MySQLDataImporterService";
                CallProcess(command, true);

                Thread.Sleep(5000);
                LogManager.Info("End installing mysql", typeof(ParametersMySQLViewModel), null);

                // Set only after every step has returned without an exception.
                e.Result = true;
            }
            catch (Exception ex)
            {
                // Cleanup calls pass false, so a failing stop or delete cannot replace the
                // original exception. After the rethrow the worker reports the exception in
                // e.Error, and the completed handler returns before reading Result.
                e.Result = false;
                LogManager.Error("Error when installing mysql", typeof(ParametersMySQLViewModel), ex);

                string command = "SC STOP MySQLDataImporterService";
                CallProcess(command, false);

                Thread.Sleep(5000);
                command = "SC delete MySQLDataImporterService";
                CallProcess(command, false);

                throw ex;
            }
        }

        /// <summary>
        /// Hides the loader in every case. It then shows the error text, mapped through
        /// DIUtility.GetMessage, or handles success.
        /// </summary>
        private void InstallMySQLWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoaderVisibility = Visibility.Collapsed;
            LoaderContent = string.Empty;

            if (e.Error != null && !string.IsNullOrEmpty(e.Error.Message))
            {
                MessageBox.Show(DIUtility.GetMessage(e.Error.Message), Resource.DataImporterUI_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Result holds a boxed bool whose string form "True" or "False" bool.Parse reads back.
            // The database screen is updated before the success box is shown.
            if (e.Result != null && bool.Parse(e.Result.ToString()))
            {
                AffectDataBaseConfigurationUI();
                MessageBox.Show(Resource.DataImporter_MySQL_SuccessfullyInstalled, Resource.DataImporter_MessageBoxTitleInformation, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Deletes the whole configuration folder recursively, including any earlier data, then
        /// extracts the archive into BaseFolder.
        /// </summary>
        private void UnzipMySqlfolder()
        {
            LogManager.Debug("Start Unzip MySQL file: " + DIConst.MySQLZipFile, typeof(ParametersMySQLViewModel), null);

            if (Directory.Exists(DIConst.MySQLConfigurationFolder))
            {
                Directory.Delete(DIConst.MySQLConfigurationFolder, true);
            }

            ZipFile.ExtractToDirectory(DIConst.MySQLZipFile, DIConst.BaseFolder);

            LogManager.Debug("End Unzip MySQL file in " + DIConst.BaseFolder, typeof(ParametersMySQLViewModel), null);
        }

        /// <summary>
        /// Empties the data folder under the configuration folder without deleting the folder
        /// itself. It then rebuilds the source directory tree there and copies every file,
        /// overwriting existing ones.
        /// </summary>
        private void CopyDataFolder()
        {
            LogManager.Debug("Start Copy data folder", typeof(ParametersMySQLViewModel), null);
            string sourceFolder = DIConst.MySQLDefaultDataFolder;
            string destinationFolder = Path.Combine(DIConst.MySQLConfigurationFolder, "data");

            DirectoryInfo directory = new DirectoryInfo(destinationFolder);
            if (directory.Exists)
            {
                // delete content of folder
                foreach (FileInfo file in directory.GetFiles()) file.Delete();
                foreach (DirectoryInfo subDirectory in directory.GetDirectories()) subDirectory.Delete(true);
            }

            // Create folders structure
            foreach (string dirPath in Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sourceFolder, destinationFolder));

            // Copy all the files
            foreach (string newPath in Directory.GetFiles(sourceFolder, "*.*", SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(sourceFolder, destinationFolder), true);

            LogManager.Debug("End Copy data folder", typeof(ParametersMySQLViewModel), null);
        }

        /// <summary>
        /// Receivers depend on the order: index 0 is the port as text, index 1 is the password.
        /// Only recipients registered as ParametersDatabaseViewModel get the message.
        /// </summary>
        private void AffectDataBaseConfigurationUI()
        {
            List<string> messages = new List<string>() { this.MySqlPort.ToString(), this.PasswordMySql };
            Messenger.Default.Send<List<string>, ParametersDatabaseViewModel>(messages);
        }

        /// <summary>
        /// Every click resets all four error visibilities, so errors from an earlier click
        /// disappear once they are fixed.
        /// </summary>
        private bool ValidateUI()
        {
            // ToString on a null int? returns an empty string, so this detects a missing port. The
            // range check below runs only when a port is present; for example 70000 or 0 shows the
            // range error.
            PortErrorMessageVisibility = string.IsNullOrEmpty(MySqlPort.ToString()) ? Visibility.Visible : Visibility.Collapsed;
            if (PortErrorMessageVisibility == Visibility.Collapsed)
            {
                PortRangeErrorMessageVisibility = (MySqlPort.HasValue && MySqlPort > 0 && MySqlPort <= 65535) ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                PortRangeErrorMessageVisibility = Visibility.Collapsed;
            }

            this.PasswordErrorMessageVisibility = string.IsNullOrEmpty(PasswordMySql) ? Visibility.Visible : Visibility.Collapsed;

            // A null password with an empty confirmation counts as a mismatch, because the strings
            // differ.
            this.ConfirmPasswordErrorMessageVisibility = PasswordMySql != ConfirmPasswordMySql ? Visibility.Visible : Visibility.Collapsed;
            if (this.ConfirmPasswordErrorMessageVisibility == Visibility.Visible)
            {
                // The message text is set only when the error is shown. An empty confirmation gets
                // the mandatory-field wording, any other mismatch gets the mismatch message.
                ConfirmPasswordErrorMessage = string.IsNullOrEmpty(ConfirmPasswordMySql) ? Resource.DataImporter_MySQLConfirmPassword + " " + Resource.DataImporter_FieldMandatory : Resource.DataImporter_MySQLConfirmPasswordErrorMessage;
            }

            if (PortErrorMessageVisibility == Visibility.Visible || PortRangeErrorMessageVisibility == Visibility.Visible || PasswordErrorMessageVisibility == Visibility.Visible || ConfirmPasswordErrorMessageVisibility == Visibility.Visible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the template my.ini from DefaultConfigurationFolder, replaces every "[port]" token
        /// with the port number, and writes the result to the configuration folder, overwriting any
        /// existing file.
        /// </summary>
        private void ModifyMySqlPort()
        {
            try
            {
                LogManager.Debug("Start modifing mysql port", typeof(ParametersMySQLViewModel), null);
                string myIniPath = Path.Combine(DIConst.DefaultConfigurationFolder, "my.ini");
                string myIni = File.ReadAllText(myIniPath);
                LogManager.Debug("Mysql port: " + this.MySqlPort, typeof(ParametersMySQLViewModel), null);
                myIni = myIni.Replace("[port]", this.MySqlPort.ToString());
                myIniPath = Path.Combine(DIConst.MySQLConfigurationFolder, "my.ini");

                File.WriteAllText(myIniPath, myIni);

                LogManager.Debug("End modifing mysql port", typeof(ParametersMySQLViewModel), null);
            }
            catch (Exception ex)
            {
                LogManager.Error("Error when modifing mysql port", typeof(ParametersMySQLViewModel), ex);
                // A bare throw keeps the original stack trace while the error is passed up to the
                // worker.
                throw;
            }
        }

        /// <summary>
        /// Runs the text through cmd /c, so SC and quoted paths are parsed by the shell. The full
        /// command is both logged and put in the error message.
        /// </summary>
        private void CallProcess(string command, bool throwException)
        {
            CallProcess("cmd", "/c " + command, command, throwException);
        }

        /// <summary>
        /// The command argument is used only for logging and the error message, which lets callers
        /// mask secrets in the real arguments. The call blocks until the process exits, with no
        /// timeout.
        /// </summary>
        private void CallProcess(string fileName, string arguments, string command, bool throwException)
        {
            LogManager.Debug("Command: " + command, typeof(ParametersMySQLViewModel), null);
            ProcessStartInfo processInfo = new ProcessStartInfo(fileName, arguments)
            {
                WindowStyle = ProcessWindowStyle.Hidden
            };

            using Process process = new Process();
            process.StartInfo = processInfo;
            process.Start();
            process.WaitForExit();

            LogManager.Debug("Exit code: " + process.ExitCode, typeof(ParametersMySQLViewModel), null);

            // The exception message is the resource prefix followed by the logged command.
            if (throwException && process.ExitCode != 0)
            {
                throw new Exception(Resource.DataImporterUI_CallProcessError + command);
            }
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes it so that standard Windows argument parsing
        /// returns the exact text. Backslashes stay literal unless they come before a quote: a run
        /// of n backslashes before a quote becomes 2n+1 followed by the quote. Trailing backslashes
        /// are doubled before the closing quote. For example, a\"b becomes "a\\\"b", C:\x\ becomes
        /// "C:\x\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;

            foreach (char character in value ?? string.Empty)
            {
                if (character == '\\')
                {
                    // Backslashes are held back until the next character shows whether they come
                    // before a quote.
                    backslashes++;
                    continue;
                }

                builder.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(character);
            }

            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
        #endregion
    }
}
