/*
 * Registers a Windows service named OBDataImporterService for the .NET installer framework,
 * running as LocalSystem with automatic start. Before each install it removes any service already
 * registered under that name and ends a running DataImporterUI process. After an uninstall it ends
 * that process again.
 */
using DICommon;
using DICommon.Helper;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using static DataImporterDAO.DIEnum;

namespace DataImporterService
{
    /// <summary>
    /// Installer custom action for the DataImporterService
    /// </summary>
    [RunInstaller(true)]
    public class DataImporterInstaller : System.Configuration.Install.Installer
    {
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        private System.ServiceProcess.ServiceProcessInstaller processInstaller;
        private System.ComponentModel.IContainer components;

        public DataImporterInstaller()
        {
            InitializeComponent();
            
            // BeforeInstall fires ahead of the child installers added below. A service left from
            // an earlier install is therefore removed before the new registration runs, instead of
            // clashing with it.
            BeforeInstall += DataImporterInstaller_BeforeInstall;

            processInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            serviceInstaller = new System.ServiceProcess.ServiceInstaller();

            // LocalSystem needs no user name or password, so the install does not prompt for an
            // account.
            processInstaller.Account = ServiceAccount.LocalSystem;

            // service config
            serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // UninstallDIService uses this same name; change both together.
            serviceInstaller.ServiceName = "OBDataImporterService";
            serviceInstaller.Description = "Data Importer Service";

            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);

        }

        private void DataImporterInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            UninstallDIService();
            KillPrincipalProcess();
        }

        /// <summary>
        /// Uninstall OBDataImporterService if it exists
        /// </summary>
        private void UninstallDIService()
        {
            // A separate ServiceInstaller is built so the uninstall targets only this name. It
            // shares this installer's Context, so its output goes to the same install log.
            if (null != Utility.IsServiceInstalled("OBDataImporterService"))
            {
                ServiceInstaller serviceInstaller = new ServiceInstaller();

                serviceInstaller.Context = Context;

                serviceInstaller.ServiceName = "OBDataImporterService";
                // Uninstall the service
                serviceInstaller.Uninstall(null);
            }
        }
        /// <summary>
        /// Kill Data Importer process
        /// </summary>
        private void KillPrincipalProcess()
        {
            // kill uiProcess
            Process uiProcess = System.Diagnostics.Process.GetProcessesByName("DataImporterUI").FirstOrDefault();
            // Only the first process with that name is ended. When none is running, nothing
            // happens.
            uiProcess?.Kill();
        }


        /// <summary>
        /// Kill Data Importer process
        /// </summary>
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);

            // The base step runs first, so the service is already removed when the process is
            // ended.
            KillPrincipalProcess();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
