/*
 * Loads filing-category and metadata mappings from CSV files into the database for one import. The
 * public entry point opens its own connection rather than the shared extractor connection. It
 * imports categories in one transaction and commits, then imports metadata in a second
 * transaction. The metadata step reads back the category mappings the first step wrote, so the two
 * steps must run in that order. On failure, only the transaction in progress is rolled back and
 * the error is rethrown, and the connection is closed in every case.
 */
using DICommon;
using DICommon.Helper;
using DICommon.Resources;
using DataImporterDAO;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DIExtraction
{
    public class DataFiling
    {

        /// <summary>
        /// Méthode permettant de d'importer les catégories de rangements depuis le fichier de mapping CSV
        /// </summary>
        public static void ImportFilingCategoriesAndMetadatasFromCSVFileIntoDB(int importID)
        {
            // Declared outside the try block so the catch block can roll back and the finally
            // block can close.
            MySqlTransaction transaction = null;
            MySqlConnection mySqlConnection = null;

            try
            {
                mySqlConnection = DbAccess.MySqlConnection(DIConfig.DIConfigInstance.DbConfig, true);
                DbAccess.OpenConnection(mySqlConnection);

                transaction = mySqlConnection.BeginTransaction();
                ImportFilingCategoriesFromCSVFileIntoDB(importID, mySqlConnection);
                transaction.Commit();
                // A second transaction begins only after the categories are committed, so a
                // metadata failure rolls back the metadata alone and leaves the categories in
                // place.
                transaction = mySqlConnection.BeginTransaction();
                // Depends on the category mappings committed just above, which it reads back
                // through GetMappingFilingCategory.
                ImportMetadataFromCSVFileIntoDB(importID, mySqlConnection);
                transaction.Commit();
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                LogManager.Error($"Error while ImportFilingCategoriesAndMetadatasFromCSVFileIntoDB for import Id = {importID}", typeof(DataFiling), ex);
                //On relance l'exception pour que le catch englobant 
                //puisse ajouté l'erreur à la fin de l'extraction
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the connection opened above is always
                // closed.
                DbAccess.CloseConnection(mySqlConnection);
            }
        }

        /// <summary>
        /// Méthode permettant d'importer les catégories de rangement depuis le fichier CSV
        /// </summary>
        /// <param name="mySqlConnection"></param>
        private static void ImportFilingCategoriesFromCSVFileIntoDB(int importID, MySqlConnection mySqlConnection)
        {
            LogManager.Info("Start of insertion filing categories from CSV File into DB", typeof(DataFiling));
            int countFilingCategory = 0;

            try
            {
                // A null or empty result is treated as a missing or badly formatted file and
                // raised further down.
                List<string[]> mapping = Utility.LoadCsvFile(DIConst.CSV_MAPPING_FILING_CATEGORIES_PATH);
                if (mapping != null && mapping.Count > 0)
                {
                    // The first row is dropped only when it matches the expected category header.
                    mapping = Utility.RemoveFirstLineIfHeader(DIConst.CSV_MAPPING_FILING_CATEGORIES_HEADER, mapping);

                    // Keys are upper-cased names, so "Invoices" and "INVOICES" reuse one inserted
                    // id. Source and portal names are kept in separate dictionaries, so the same
                    // name appearing on both sides gets two rows.
                    Dictionary<string, int> mappingListFilingCategorySource = new Dictionary<string, int>();
                    Dictionary<string, int> mappingListFilingCategoryPortal = new Dictionary<string, int>();

                    foreach (string[] readLineRow in mapping)
                    {
                        // The first invalid row aborts the whole category import and its
                        // transaction; its position is reported 1-based within the list after any
                        // header removal.
                        if (Utility.IsValidArrayOfIds(readLineRow))
                        {
                            //CASE FOR FILING_CATEGORY_SOURCE
                            if (!mappingListFilingCategorySource.Keys.Contains(readLineRow[0].ToUpper()))
                            {
                                int idFilingCategorySource = DbAccess.InsertFilingCategory(readLineRow[0], importID, mySqlConnection);
                                mappingListFilingCategorySource.Add((readLineRow[0].ToUpper()), idFilingCategorySource);
                            }

                            //CASE FOR FILING_CATEGORY_PORTAL
                            if (!mappingListFilingCategoryPortal.Keys.Contains(readLineRow[1].ToUpper()))
                            {
                                int idFilingCategoryPortal = DbAccess.InsertFilingCategory(readLineRow[1], importID, mySqlConnection);
                                mappingListFilingCategoryPortal.Add(readLineRow[1].ToUpper(), idFilingCategoryPortal);
                            }

                            //On ajoute le mapping
                            DbAccess.InsertMappingFilingCategory(mappingListFilingCategoryPortal[readLineRow[1].ToUpper()], mappingListFilingCategorySource[readLineRow[0].ToUpper()], mySqlConnection);
                            countFilingCategory++;
                        }
                        else
                        {
                            throw new Exception(string.Format(Resource.DataImporter_InvalidConfigurationMappingFilingRule, mapping.IndexOf(readLineRow) + 1, DIConst.CSV_MAPPING_FILING_CATEGORIES_PATH));
                        }
                    }
                }
                else
                {
                    throw new Exception(string.Format(Resource.DataImporterError_CannotFindFileOrIncorrectFormat, DIConst.CSV_MAPPING_FILING_CATEGORIES_PATH));
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error importing filing categories from CSV", typeof(DataFiling), ex);
                throw;
            }

            LogManager.Info($"End of insertion filing categories from CSV File into DB => {countFilingCategory} inserted", typeof(DataFiling));
        }

        /// <summary>
        /// Méthode permettant d'importer les métadatas depuis le fichier CSV
        /// </summary>
        /// <param name="mySqlConnection"></param>
        private static void ImportMetadataFromCSVFileIntoDB(int importID, MySqlConnection mySqlConnection)
        {
            LogManager.Info("Start of insertion metadatas from CSV File into DB", typeof(DataFiling));
            int countMetadata = 0;

            try 
            {
                // SQL get all filing category from mapping to have info about portal category
                List<MappingFilingCategory> mappingFC = DbAccess.GetMappingFilingCategory(importID, mySqlConnection);

                //We concat portal filing category with folder
                foreach (string portalfilingCategory in mappingFC.Select(x => x.FilingCategoryPortal).Distinct())
                {
                    //chemin absolu du fichier CSV contenant les informations de mapping des métadatas
                    string mappingFilePath = $"{DIConst.CSV_MAPPING_METADATA_FOLDER_PATH}{portalfilingCategory}.csv";
                    try
                    {
                        //On charge le contenu du fichier de mapping correspondant
                        List<string[]> metadataRows = Utility.LoadCsvFile(mappingFilePath);
                        // delete empty line
                        metadataRows = Utility.ValidateCsvFileContaining(metadataRows);

                        // A null result means the file is missing or invalid, which the inner
                        // catch below turns into a configuration error for this category.
                        if (metadataRows != null)
                        {
                            metadataRows = Utility.RemoveFirstLineIfHeader(DIConst.CSV_MAPPING_METADATA_HEADER, metadataRows);
                            foreach (string[] readLineRow in metadataRows)
                            {
                                if (Utility.IsValidArrayOfIds(readLineRow))
                                {
                                    //On recupere l'id du filing category portal correspondant
                                    string idfilingCategoryPortal = mappingFC.FirstOrDefault(meta => meta.FilingCategoryPortal == portalfilingCategory).IdPortal.ToString();

                                    //INSERT METADATA WITHOUT TYPE
                                    int idMetadataPortal = DbAccess.InsertMetadata(readLineRow[0], idfilingCategoryPortal,null,"",  importID, mySqlConnection);
                                    //On insert les metadata sources correspondantes (peut en avoir plusieurs pour un meme portal metadata)
                                    foreach (MappingFilingCategory mappingFCSource in mappingFC.Where(meta => meta.FilingCategoryPortal == portalfilingCategory))
                                    {
                                        //INSERT METADATA FORMATED WITH TYPE
                                        DIEnum.MetadataTypeEnum? metadataType = null;
                                        //In CSV file a metadata can be defined as numeric or date? If yes we convert it
                                        if (readLineRow.Length == 3 && readLineRow[2].ToUpper() == nameof(DIEnum.MetadataTypeEnum.Numeric).ToUpper())
                                        {
                                            metadataType = DIEnum.MetadataTypeEnum.Numeric;
                                        }
                                        else if (readLineRow.Length == 3 && readLineRow[2].ToUpper() == DIEnum.MetadataTypeEnum.Date.ToString().ToUpper())
                                        {
                                            metadataType = DIEnum.MetadataTypeEnum.Date;
                                        }
                                        string idMappingFC = mappingFCSource.IdSource.ToString();
                                        int idMetadataSource = DbAccess.InsertMetadata(readLineRow[1], idMappingFC, null, string.Empty, importID, mySqlConnection, metadataType);

                                        //On ajoute le mapping
                                        DbAccess.InsertMappingMetadata(idMetadataPortal, idMetadataSource, mySqlConnection);
                                        countMetadata++;
                                    }
                                }
                                else
                                {
                                    // Invalid metadata rows are only warned about and skipped,
                                    // whereas an invalid category row aborts its import.
                                    LogManager.Warn($"Metadata's Mapping is not valid. Please, verify line containing : {string.Join(";", readLineRow)}", typeof(DataFiling));
                                }
                            }
                        }
                        else
                        {
                            throw new Exception($"Cannot find file {mappingFilePath} or format is incorrect");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure for one category is rewrapped with the category name and the
                        // absolute path of its file, keeping the original as the inner exception.
                        // This ends the loop, so later categories are not processed, and the outer
                        // catch logs and rethrows so the caller rolls back the metadata
                        // transaction.
                        string fullFilePath = Path.GetFullPath(DIConst.CSV_MAPPING_METADATA_FOLDER_PATH) + portalfilingCategory + ".csv";
                        throw new Exception(string.Format(Resource.DataImporter_InvalidConfigurationMappingMetadata, portalfilingCategory, fullFilePath), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Error importing metadatas from CSV", typeof(DataFiling), ex);
                throw;
            }

            // The count is the number of source-metadata mappings inserted, not the number of CSV
            // rows.
            LogManager.Info($"End of insertion metadatas from CSV File into DB => {countMetadata} inserted", typeof(DataFiling));
        }
    }
}
