-- Stand-in for the RIS archive database ("Mirovel"): the database named Document on the customer site
-- (DIConst.mirovelDBName), reached through MirovelConfig.DbConfig (SQL Server on site, or MySQL),
-- whose document files lie under MirovelConfig.DocumentsServerPath. That database is outside this
-- program and cannot be had; this is the plainest MariaDB schema of the tables and columns that
-- DIExtraction.MirovelDataExtracter reads. The tests create it in a database named Document.

-- One row per archived document. Its file is DocumentsServerPath\Doc_RootPath\Doc_DocPath\Doc_FileName.
CREATE TABLE IF NOT EXISTS ris_document (
  Doc_Id               INT           NOT NULL,  -- archive id, kept as document.Doc_IdSource
  Doc_Type             VARCHAR(255)  NOT NULL,  -- archive document type: IdFilingCategoryDms in Mapping_Filing_Categories.csv
  Doc_RootPath         VARCHAR(255)  NOT NULL,  -- one of MirovelConfig.RootPaths
  Doc_DocPath          VARCHAR(1024) NOT NULL,  -- folder under the root path, filtered by MirovelConfig.DocPaths (empty for the root path itself)
  Doc_FileName         VARCHAR(255)  NOT NULL,  -- file name with its extension
  Doc_CreationDate     DATETIME      NOT NULL,
  Doc_ModificationDate DATETIME      NOT NULL,  -- compared with ImportFromDate / ImportToDate
  PRIMARY KEY (Doc_Id)
);

-- Later versions of a document, numbered from 1; their files are in the folder of the document.
CREATE TABLE IF NOT EXISTS ris_document_version (
  Doc_Id       INT          NOT NULL,
  Ver_Number   INT          NOT NULL,
  Ver_FileName VARCHAR(255) NOT NULL,
  PRIMARY KEY (Doc_Id, Ver_Number)
);

-- Metadata values of a document; Meta_Name is IdMetadataDms in Mapping\Metadata\<portal type>.csv.
CREATE TABLE IF NOT EXISTS ris_document_metadata (
  Doc_Id     INT          NOT NULL,
  Meta_Name  VARCHAR(255) NOT NULL,
  Meta_Value TEXT         NULL,
  PRIMARY KEY (Doc_Id, Meta_Name)
);

-- Comments of a document, in order.
CREATE TABLE IF NOT EXISTS ris_document_comment (
  Com_Id   INT  NOT NULL AUTO_INCREMENT,
  Doc_Id   INT  NOT NULL,
  Com_Text TEXT NOT NULL,
  PRIMARY KEY (Com_Id)
);
