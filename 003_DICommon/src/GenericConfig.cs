using System;
using System.Collections.Generic;
using System.Diagnostics;
using DataImporterDAO;
using DICommon.Helper;
using DICommon.Resources;

namespace DICommon
{
    /// <summary>
    /// Settings for generic file imports, stored in DIConst.GenericConfigFile.
    /// </summary>
    public class GenericConfig : IConfig, ICloneable
    {
        public List<SharedFolder> SharedFolders { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use same name].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use same name]; otherwise, <c>false</c>.
        /// </value>
        public bool UseSameName { get; set; }

        /// <summary>
        /// Gets or sets the X path for file and folder.
        /// </summary>
        /// <value>
        /// The file x path.
        /// </value>
        public string FileXPath { get; set; }

        /// <summary>
        /// Gets or sets the name of the file x.
        /// </summary>
        /// <value>
        /// The name of the file x.
        /// </value>
        public string FileXName { get; set; }

        /// <summary>
        /// Gets or sets the file extension.
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        public DIEnum.FileExtension FileExtension { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [delete imported file].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [delete imported file]; otherwise, <c>false</c>.
        /// </value>
        public bool DeleteImportedFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether file is CSV with header
        /// </summary>
        public bool IsCsvWithHeader { get; set; }
        public string CsvSeparator { get; set; }

        public GenericConfig()
        {
            SharedFolders = new List<SharedFolder>();
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            ObjectXMLSerializer<GenericConfig>.Save(this, DIConst.GenericConfigFile);
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <returns></returns>
        public static GenericConfig Load()
        {
            GenericConfig genericConfig = null;

            try
            {
                genericConfig = ObjectXMLSerializer<GenericConfig>.Load(DIConst.GenericConfigFile);
            }
            catch (Exception ex)
            {
                // Compares the current method name with the method where the exception was thrown;
                // only a name match is wrapped as invalid-configuration, and any other failure is
                // rethrown unchanged.
                if (new StackTrace().GetFrame(0).GetMethod().Name !=
                    new StackTrace(ex).GetFrame(0).GetMethod().Name)
                {
                    throw;
                }
                throw new Exception(string.Format(Resource.DataImporter_InvalidConfiguration,
                    DIConst.GenericConfigFile), ex);
            }

            return genericConfig;
        }

        /// <summary>
        /// Shallow copy: the SharedFolders list is shared with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
