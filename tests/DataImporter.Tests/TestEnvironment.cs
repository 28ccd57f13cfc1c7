using System;
using System.IO;
using DataImporterDAO.Utility;
using DICommon;
using DICommon.Helper;
using MySql.Data.MySqlClient;
using Xunit;

// Namespace DataImporterTests (not DataImporter.Tests): a root namespace named DataImporter would
// hide the DIImport.DataImporter class in every test file.
namespace DataImporterTests
{
    /// <summary>
    /// Shared setup. Init() points DIConst's paths at a fresh temporary install folder holding the
    /// shipped Default Config, and writes its Configuration\DataImporter.config with the test
    /// MariaDB (DI_DB_PORT, DI_DB_USER, DI_DB_PASSWORD), before DIConfig.DIConfigInstance is read.
    /// Call it first in any test that reaches DIConst or DIConfig.
    /// </summary>
    public static class TestEnvironment
    {
        private static readonly Lazy<string> baseFolder = new Lazy<string>(Setup);

        public static string BaseFolder => baseFolder.Value;

        public static void Init() => _ = baseFolder.Value;

        private static string Env(string name, string defaultValue) => Environment.GetEnvironmentVariable(name) ?? defaultValue;

        private static string Setup()
        {
            // The output folder, the program's Bin (test runners may load DICommon.dll from a shadow copy).
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // The build copies Default Config and DBScript beside the output folder (Directory.Build.targets).
            string shipped = Path.GetDirectoryName(bin);
            string root = Path.Combine(Path.GetTempPath(), "DataImporterTests-" + Guid.NewGuid().ToString("N"));
            string sep = Path.DirectorySeparatorChar.ToString();

            DIConst.BaseFolder = root + sep;
            DIConst.ConfigurationFolder = Path.Combine(root, "Configuration");
            DIConst.DefaultConfigurationFolder = Path.Combine(root, "Default Config");
            DIConst.LogFolder = Path.Combine(root, "Bin", "Log");
            DIConst.ConfigFile = Path.Combine(DIConst.ConfigurationFolder, "DataImporter.config");
            DIConst.DefaultConfigFile = Path.Combine(DIConst.DefaultConfigurationFolder, "DataImporter.config");
            DIConst.MySQLDefaultDataFolder = Path.Combine(DIConst.DefaultConfigurationFolder, "Default Data");
            DIConst.GenericConfigFile = Path.Combine(DIConst.ConfigurationFolder, "Generic.config");
            DIConst.FolderToQueueConfigFile = Path.Combine(DIConst.ConfigurationFolder, "FolderToQueue.config");
            DIConst.ImportsDataFolder = Path.Combine(root, "ImportsData");
            DIConst.ImportsDataFolderTemp = Path.Combine(root, "Temp") + sep;
            DIConst.ImportToQueueToProcessFolder = Path.Combine(root, "Temp", "ImportToQueue", "ToProcess");
            DIConst.ImportToQueueProcessedFolder = Path.Combine(root, "Temp", "ImportToQueue", "Processed");
            DIConst.ImportDownloadCsvFolder = Path.Combine(root, "Temp", "CsvFolder") + sep;
            DIConst.CSV_MAPPING_FILING_CATEGORIES_PATH = Path.Combine(DIConst.ConfigurationFolder, "Mapping", "Mapping_Filing_Categories.csv");
            DIConst.DEFAULT_CSV_MAPPING_FILING_CATEGORIES_PATH = Path.Combine(DIConst.DefaultConfigurationFolder, "Mapping", "Mapping_Filing_Categories.csv");
            DIConst.CSV_MAPPING_METADATA_FOLDER_PATH = Path.Combine(DIConst.ConfigurationFolder, "Mapping", "Metadata") + sep;
            DIConst.CSV_METADATA_REPLACE_VALUE_PATH = Path.Combine(DIConst.ConfigurationFolder, "Mapping", "Metadata_Replace_Value.csv");
            DIConst.DEFAULT_CSV_METADATA_REPLACE_VALUE_PATH = Path.Combine(DIConst.DefaultConfigurationFolder, "Mapping", "Metadata_Replace_Value.csv");

            foreach (string folder in new[] { DIConst.ConfigurationFolder, DIConst.LogFolder, DIConst.ImportsDataFolder, DIConst.ImportToQueueToProcessFolder, DIConst.ImportToQueueProcessedFolder, DIConst.ImportDownloadCsvFolder })
            {
                Directory.CreateDirectory(folder);
            }
            CopyFolder(Path.Combine(shipped, "Default Config"), DIConst.DefaultConfigurationFolder);

            DIConfig config = ObjectXMLSerializer<DIConfig>.Load(DIConst.DefaultConfigFile);
            config.DbConfig.ServerName = "127.0.0.1";
            config.DbConfig.Port = int.Parse(Env("DI_DB_PORT", "3307"));
            config.DbConfig.UserName = Env("DI_DB_USER", "dataimporter");
            // Stored encrypted, as DbAccess.GetConnectionString decrypts it.
            config.DbConfig.Password = Convert.ToBase64String(Encryption.Encrypt(Env("DI_DB_PASSWORD", "dataimporter"), "ENCRYPTION_KEY_PLACEHOLDER"));
            ObjectXMLSerializer<DIConfig>.Save(config, DIConst.ConfigFile);

            // DbAccess reads ..\DBScript\DIDBCreationScript.sql from the working folder: the program runs from Bin.
            Directory.SetCurrentDirectory(bin);
            return root;
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }

    /// <summary>
    /// The "db" collection: a dataimporter schema created afresh from the shipped script through
    /// DbAccess, and an open connection got as the programs get theirs.
    /// </summary>
    public class DbFixture : IDisposable
    {
        public MySqlConnection Connection { get; }

        public DbFixture()
        {
            TestEnvironment.Init();
            DbConfig dbConfig = DIConfig.DIConfigInstance.DbConfig;
            using (MySqlConnection server = DbAccess.MySqlConnection(dbConfig, false))
            {
                server.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS dataimporter", server).ExecuteNonQuery();
            }
            DbAccess.CreateDatabaseAndTables(dbConfig);
            // Connections opened before the drop have no default database any more.
            MySqlConnection.ClearAllPools();
            Utility.ReOpenConnection();

            Connection = DbAccess.MySqlConnection(dbConfig);
            DbAccess.OpenConnection(Connection);
        }

        public void Dispose() => DbAccess.CloseConnection(Connection);
    }

    /// <summary>
    /// Put every test that reaches the database in this collection: its fixture drops and
    /// re-creates the schema, so it runs alone.
    /// </summary>
    [CollectionDefinition("db", DisableParallelization = true)]
    public class DbCollection : ICollectionFixture<DbFixture>
    {
    }
}
