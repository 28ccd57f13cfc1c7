/*
 * Backs the wizard step where the user enters SQL Server connection details. Server, port, user
 * name and password are bound properties, and each required field has an error visibility plus a
 * border thickness derived from it. IsDBValid checks those fields and then tries a connection to
 * the Document database. DoButtonNext and DoButtonPrevious call IsDBValid and switch tabs by
 * setting flags on the MainScreenViewModel found as the DataContext of the passed window.
 * LoadConfig fills the fields from the saved configuration.
 */
using DICommon;
using DataImporterUI.Pages.Wizard;
using System;
using DataImporterDAO;
using System.ComponentModel;
using System.Windows;

namespace DataImporterUI.ViewModels.Wizard.Mirovel
{
    public class MirovelDatabaseUCViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// All error visibilities start collapsed, so no message shows before the first validation.
        /// </summary>
        private string _serverName;
        private Visibility _serverNameErrorMessageVisibility = Visibility.Collapsed;
        private string _userName;
        private Visibility _usernameErrorMessageVisibility = Visibility.Collapsed;
        private string _password;
        private int? _port;
        private Visibility _passwordErrorMessageVisibility = Visibility.Collapsed;
        private string _errMessage;
        private Visibility _errMessageVisibility = Visibility.Collapsed;




        public MirovelDatabaseUCViewModel()
        {
            
        }

        public string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                }

                // The notification is raised even when the value is unchanged, unlike the
                // visibility setters, which raise only on a real change.
                RaisePropertyChanged(() => this.ServerName);
            }
        }

        public Visibility ServerNameErrorMessageVisibility
        {
            get
            {
                return _serverNameErrorMessageVisibility;
            }
            set
            {
                if (_serverNameErrorMessageVisibility != value)
                {
                    _serverNameErrorMessageVisibility = value;
                    RaisePropertyChanged(() => this.ServerNameErrorMessageVisibility);
                    // The thickness is computed from the visibility and has no setter, so raising
                    // it here is what makes a bound border refresh.
                    RaisePropertyChanged(() => this.ServerNameBorderThickness);
                }
            }
        }

        public int ServerNameBorderThickness
        {
            get
            {
                // Only Visible gives 1; Collapsed and Hidden both give 0.
                if (ServerNameErrorMessageVisibility != Visibility.Visible)
                    return 0;
                else
                    return 1;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                }

                RaisePropertyChanged(() => this.UserName);
            }
        }

        public Visibility UsernameErrorMessageVisibility
        {
            get
            {
                return _usernameErrorMessageVisibility;
            }
            set
            {
                if (_usernameErrorMessageVisibility != value)
                {
                    _usernameErrorMessageVisibility = value;
                    RaisePropertyChanged(() => this.UsernameErrorMessageVisibility);
                    RaisePropertyChanged(() => this.UsernameBorderThickness);
                }
            }
        }

        public int UsernameBorderThickness
        {
            get
            {
                if (UsernameErrorMessageVisibility != Visibility.Visible)
                    return 0;
                else
                    return 1;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                {
                    _password = value;
                }

                RaisePropertyChanged(() => this.Password);
            }
        }

        public Visibility PasswordErrorMessageVisibility
        {
            get
            {
                return _passwordErrorMessageVisibility;
            }
            set
            {
                if (_passwordErrorMessageVisibility != value)
                {
                    _passwordErrorMessageVisibility = value;
                    RaisePropertyChanged(() => this.PasswordErrorMessageVisibility);
                    RaisePropertyChanged(() => this.PasswordBorderThickness);
                }
            }
        }

        public int PasswordBorderThickness
        {
            get
            {
                if (PasswordErrorMessageVisibility != Visibility.Visible)
                    return 0;
                else
                    return 1;
            }
        }

        /// <summary>
        /// A null port is passed as is into the DbConfig built by IsDBValid.
        /// </summary>
        public int? Port
        {
            get
            {
                return _port;
            }
            set
            {
                if (_port != value)
                {
                    _port = value;
                }

                RaisePropertyChanged(() => this.Port);
            }
        }

        /// <summary>
        /// Holds the message of the exception from the last failed connection check, or empty after
        /// a successful one.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errMessage;
            }
            set
            {
                if (_errMessage != value)
                {
                    _errMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                }

            }
        }
        public Visibility ErrorMessageVisibility
        {
            get
            {
                return _errMessageVisibility;
            }
            set
            {
                if (_errMessageVisibility != value)
                {
                    _errMessageVisibility = value;
                    RaisePropertyChanged("ErrorMessageVisibility");
                }

            }
        }


        /// <summary>
        /// The setters in this class notify through RaisePropertyChanged from the base class, not
        /// through this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// In edit mode the user can leave this step backwards only when IsDBValid passes; false
        /// tells the caller to stay. Outside edit mode it always goes back and returns true.
        /// </summary>
        public bool DoButtonPrevious(object window, ref Configuration configuration)
        {
           
            if (MainScreenViewModel.MirovelEditMode)
            {
                if (IsDBValid())
                {
                    GoBack(window);
                }
                else
                {
                    return false;                   
                }
            }
            else
            {
                GoBack(window);
            }
            return true;
        }

        /// <summary>
        /// Requires the window to be a MainScreen whose DataContext is a MainScreenViewModel. It
        /// re-enables and selects the type tab and deselects this tab, which stays enabled only in
        /// edit mode.
        /// </summary>
        private void GoBack(object window)
        {
                    ((window as MainScreen).DataContext as MainScreenViewModel).TabTypeEnabled = true;
                    ((window as MainScreen).DataContext as MainScreenViewModel).TabMirovelDBEnabled = MainScreenViewModel.MirovelEditMode;
                    ((window as MainScreen).DataContext as MainScreenViewModel).TabTypeSelected = true;
                    ((window as MainScreen).DataContext as MainScreenViewModel).TabMirovelDBSelected = false;
        }

        /// <summary>
        /// Moves on to the remote folder tab only when IsDBValid passes. Otherwise nothing changes
        /// here, and the error flags that IsDBValid set show what is wrong. The window has the same
        /// precondition as in GoBack.
        /// </summary>
        public void DoButtonNext(object window, ref Configuration configuration)
        {
            if(IsDBValid())
            {
                ((window as MainScreen).DataContext as MainScreenViewModel).TabMirovelDBEnabled = MainScreenViewModel.MirovelEditMode;
                ((window as MainScreen).DataContext as MainScreenViewModel).TabMirovelRemoteFolderEnabled = true;
                ((window as MainScreen).DataContext as MainScreenViewModel).TabMirovelDBSelected = false;
                ((window as MainScreen).DataContext as MainScreenViewModel).TabMirovelRemoteFolderSelected = true;
            }
            

        }

        /// <summary>
        /// The saved configuration bytes must deserialize to a MirovelConfig with a DbConfig.
        /// Assigning through the properties raises notifications, so the bound fields refresh.
        /// </summary>
        public void LoadConfig()
        {
            var savedConfig = ObjectXMLSerializer<MirovelConfig>.Deserialize(MainScreenViewModel.Configuration.ByteArrayConfig);

            ServerName = savedConfig.DbConfig.ServerName;
            Port = savedConfig.DbConfig.Port;
            UserName = savedConfig.DbConfig.UserName;
            Password = savedConfig.DbConfig.Password;

        }

        /// <summary>
        /// check if the db is valid and return true if it's valid and show an error message in the other case
        /// </summary>
        /// <returns></returns>
        public bool IsDBValid()
        {
            // An empty server name returns at once, so the user name and password flags keep their
            // state from the previous call.
            if (string.IsNullOrWhiteSpace(ServerName))
            {
                ServerNameErrorMessageVisibility = Visibility.Visible;
                return false;
            }
            else
            {
                ServerNameErrorMessageVisibility = Visibility.Collapsed;
            }

            if (string.IsNullOrWhiteSpace(UserName))
            {
                UsernameErrorMessageVisibility = Visibility.Visible;
            }
            else { UsernameErrorMessageVisibility = Visibility.Collapsed; }

            // The user name uses IsNullOrWhiteSpace but the password uses IsNullOrEmpty, so a
            // password of only spaces passes.
            if (string.IsNullOrEmpty(Password))
            {
                PasswordErrorMessageVisibility = Visibility.Visible;
            }
            else { PasswordErrorMessageVisibility = Visibility.Collapsed; }

            // Both fields are flagged before this single return, so a missing user name and a
            // missing password show their messages together.
            if (string.IsNullOrWhiteSpace(ServerName) || string.IsNullOrWhiteSpace(UserName) || string.IsNullOrEmpty(Password))
            {
                return false;
            }

            //If no errors, we need to check the database connection
            try
            {
                // At this point UserName and Password are both non-empty, so UseCredentials always
                // comes out true. For example, user "u" with password "p" gives true.
                var dbConfig = new DbConfig()
                {
                    DataBaseType = DIEnum.DatabaseType.SqlServer,
                    ServerName = ServerName,
                    Database = "Document",
                    UserName = UserName,
                    Password = Password,
                    UseCredentials = (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password)) ? false : true,
                    Port = Port,

                };

                // Any exception from the check is caught below and its message is shown, so a
                // failed connection makes the method return false rather than throw.
                DICommon.Helper.Utility.CheckDBConnection(dbConfig);

                ErrorMessageVisibility = Visibility.Collapsed;
                ErrorMessage = string.Empty;
            }
            catch (Exception exp)
            {
                ErrorMessageVisibility = Visibility.Visible;
                ErrorMessage = exp.Message;
            }
            // Every earlier failure has already returned, so the result depends only on the
            // connection check: true after success, false after a caught exception.
            return ErrorMessageVisibility != Visibility.Visible;

        }
    }
}
