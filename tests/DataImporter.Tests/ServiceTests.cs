/*
 * Checks the Windows service's side of the import lifecycle against the database schema that the
 * "db" fixture builds. One test writes import rows with chosen statuses and checks which ones the
 * service's status query returns. The other test starts the service with a configuration value it
 * cannot apply and expects the start to fail. The shared config singleton is restored afterwards,
 * so later tests are not affected.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceProcess;
using DataImporterDAO;
using DICommon;
using MySql.Data.MySqlClient;
using Xunit;

namespace DataImporterTests
{
    /// <summary>
    /// The Windows service's polling: each pass starts the imports whose status is New, the
    /// status the desktop client writes when the user starts an import.
    /// </summary>
    [Collection("db")]
    public class ServiceTests
    {
        /// <summary>
        /// Comes from the shared fixture, which opens and closes it, so these tests never dispose
        /// it.
        /// </summary>
        private readonly MySqlConnection connection;

        public ServiceTests(DbFixture fixture)
        {
            connection = fixture.Connection;
        }

        [Fact]
        public void Polling_PicksTheStartedImport_NotTheFinishedOne()
        {
            int started = NewImport(DIEnum.ImportStatus.ToStart);
            int finished = NewImport(DIEnum.ImportStatus.Finished);

            // The status is passed as its integer value, which is how the query and the rows
            // written by NewImport store it.
            List<int> polled = DbAccess.GetImportByStatus((int)DIEnum.ImportStatus.New);

            Assert.Contains(started, polled);
            Assert.DoesNotContain(finished, polled);
        }

        [Fact]
        public void Start_WhenTheSettingsCannotBeApplied_Fails()
        {
            // DIConfig.DIConfigInstance is process-wide state, so the old culture is kept here and
            // put back in the finally block.
            string culture = DIConfig.DIConfigInstance.UICulture;
            DIConfig.DIConfigInstance.UICulture = "not a culture";
            try
            {
                // OnStart is protected on ServiceBase, so it is reached through reflection.
                MethodInfo onStart = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);
                var service = new DataImporterService.DataImporterService();
                // MethodInfo.Invoke wraps whatever OnStart throws in a TargetInvocationException,
                // so the test only asks for some exception.
                Assert.ThrowsAny<Exception>(() => onStart.Invoke(service, new object[] { new string[0] }));
            }
            finally
            {
                DIConfig.DIConfigInstance.UICulture = culture;
            }
        }

        private int NewImport(DIEnum.ImportStatus status)
        {
            // The GUID keeps each configuration name distinct in a schema that all db tests share.
            // The import row needs the ConfigID that InsertConfiguration assigns.
            var configuration = new Configuration { ConfigName = "Service " + Guid.NewGuid(), ConfigType = DIEnum.CONFIGTYPE_GENERIC, ByteArrayConfig = new byte[0] };
            DbAccess.InsertConfiguration(configuration);
            using (var command = new MySqlCommand("INSERT INTO import (Imp_Name, Imp_Status, Configuration_Config_Id) VALUES ('Service', @status, @configId); SELECT LAST_INSERT_ID()", connection))
            {
                command.Parameters.AddWithValue("@status", (int)status);
                command.Parameters.AddWithValue("@configId", configuration.ConfigID);
                // The INSERT returns no result set, so ExecuteScalar reads the new row id from the
                // SELECT. Convert.ToInt32 accepts whatever integer type the driver boxes it as.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}
